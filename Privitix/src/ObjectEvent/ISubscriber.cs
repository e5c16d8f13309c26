using System;

namespace Privitix.ObjectEvent
{
	/// <summary>
	/// A subscriber interface
	/// </summary>
	public interface ISubscriber
	{
        /// <summary>
        /// The ID of the subscriber
        /// </summary>
        int ID
        {
            // The subscriber ID is passed back as iSubscriberID in OnEvent.
            get;
        }
		/// <summary>
		/// An event that was triggered by IPublisher.
		/// The receiver of this event should keep a reverse table of IPublisher:Int32 so
		/// the the identification is relatively easy since the id's are unique.
		/// <seealso cref="IPublisher.ID"/>
		/// </summary>
		/// <param name="iSubscriberID">The identity of the subscriber instance</param>
		/// <param name="sender">IPublisher that caused the change. Use ID to identify it.</param>
		/// <param name="strOperation">
		/// Operation that triggered the Event, i.e. (Created, Modified, Renamed or Deleted), Could also be an operation such as rebuildASCX.
		/// </param>
		/// <param name="arg">Changed Value.</param>
		void OnEvent( int iSubscriberID, IPublisher sender, string strOperation, object arg );
	}
}
