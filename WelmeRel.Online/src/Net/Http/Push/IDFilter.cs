namespace WelmeRel.Online.Net.Http.Push
{
	/// <summary>
	/// Defines a filter that filters outgoing packets based on ID of the item.
	/// </summary>
	public class IDFilter : OutputFilter
	{
		public IDFilter(long id)
		{
			this._id = id;
		}

		/// <summary>
		/// Subscribed messages decide for themselves whether they match this session and ID. All
		/// other messages match only on an equal ID.
		/// </summary>
		public override bool Accept(PushConnection connection, IPushMessage message)
		{	
			ISubscribedPushMessage itemAsISubscribedPushMessage = null;

			if ((itemAsISubscribedPushMessage = message as ISubscribedPushMessage) != null) // if it's a subscribed push item, the item itself should determine if the item if going to get forwarded
				return itemAsISubscribedPushMessage.AcceptID(connection.Session, _id);
			
			return message.ID == _id; // Otherwise we'll do a plain comparison
		}

		private long _id;
	}
}
