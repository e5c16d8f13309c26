namespace Privitix.Message.Sms.DAO
{
	using Privitix.DAO;
	using Privitix.Threading;
	using Privitix.Message;
	using Privitix.Message.DAO;

	/// <summary>
	/// Data access implementation for SmsMessage
	/// </summary>
	public class SmsMessageDAOSQL : ProviderMessageDAOSQL
	{
		/// <summary>
		/// Create an sms queue item from current data.
		/// </summary>
		/// <returns>An sms message queue item.</returns>
		protected override QueueItem CreateItem()
		{
			SmsMessage item = null;
			// Returns null when the base row is empty, so callers must check for null.
			if (IsBaseEmpty == false)
			{
				// ClientAddress must parse as an MSISDN, otherwise creating the item fails.
				item = new SmsMessage(Message, MSISDN.Parse(ClientAddress), TimestampClient);
			}

			return item;
		}
	}
}
