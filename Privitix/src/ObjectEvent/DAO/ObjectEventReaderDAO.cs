using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.ObjectEvent.DAO
{
    /// <summary>
    /// Class that reads data about objects related through Observer(pub-sub) relationships
    /// </summary>
    public class ObjectEventReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Holds the query for the current call; GetSqlCommand returns it, so each method sets it
        /// before enumerating Execute. Calls on one instance cannot run interleaved.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Returns all subscribers of a spesific object type (publisher) and operation
		/// </summary>
		/// <param name="publisherType">Type of the publisher</param>
		/// <param name="iPublisherID">ID of the publisher. 0 is a wildcard.</param>
		/// <param name="strOperation">The Operation(event) to get subscribers of</param>
		/// <param name="iAppID">ID of application that the publisher and subscribers owns</param>
		/// <returns>An Enumerator of SubscriberBags</returns>
        public IEnumerable<SubscriberBag> GetSubscribers(Type publisherType, int iPublisherID, string strOperation, int iAppID)
		{
			// A publisher ID of 0 matches rows for this exact ID plus wildcard rows (pub_id 0)
			// stored for application 0 or for iAppID. Only the operation goes through
			// EscapeString; the type name and IDs are concatenated as they are.
			m_strSQL = "SELECT * FROM obj_publisher_subscriber ops WHERE ops.pub_type_name = '" + publisherType.FullName
				+ "' AND (ops.pub_id = " + iPublisherID + " OR (ops.pub_id = 0 AND ops.application_id IN (0, " + iAppID + "))) AND ops.operation = '" +
				EscapeString(strOperation) + "'";
            // The method is an iterator, so the query runs only when the caller starts
            // enumerating, not when GetSubscribers is called.
            foreach (System.Data.IDataReader drAccess in Execute())
            {
                // Each bag carries the subscriber's ID, type name and assembly name, enough to
                // locate the subscriber type again.
                SubscriberBag bag = new SubscriberBag(
                    GetInteger(drAccess, "sub_id"),
                    GetString(drAccess, "sub_type_name"),
                    GetString(drAccess, "sub_assembly_name")
                    );
                yield return bag;
            }			
        }        

		/// <summary>
		/// Gets all publishers of a specified object (subscriber)
		/// </summary>
		/// <param name="sub">The subscriber</param>
		/// <param name="strOperation">what is subscribed to</param>
		/// <returns>An Enumerator of SubscriberBags</returns>
		public IEnumerable<SubscriberBag> GetPublishers(ISubscriber sub, String strOperation)
		{
            // Stays 0 for a removed BOItem, so a removed item is rejected below the same way an
            // unset ID is.
            int iSubscriberID = 0;
            if (sub is Privitix.DAO.BOItem)
            {
                Privitix.DAO.BOItem item = (Privitix.DAO.BOItem)sub;
                if (!item.IsRemoved)
                {
                    iSubscriberID = sub.ID;
                }
            }
            else
            {
                iSubscriberID = sub.ID;
            }
            
			// IDs of 0 or below are refused, since 0 is the wildcard on the publisher side and has
			// no meaning for a subscriber.
			if (iSubscriberID <= 0)
			{
				throw new ArgumentException("Invalid subscriber argument", "sub");
				 
			}
			// Matches on the runtime type of sub, so a derived class finds only rows stored under
			// its own full name.
			m_strSQL = "SELECT * FROM obj_publisher_subscriber ops WHERE ops.sub_type_name = '" + sub.GetType().FullName
                + "' AND ops.sub_id = " + iSubscriberID + " AND ops.operation = '" + EscapeString(strOperation) + "'";
            foreach (System.Data.IDataReader drAccess in Execute())
            {
                // The same bag type is reused here, filled from the publisher columns.
                SubscriberBag bag = new SubscriberBag(
                    GetInteger(drAccess, "pub_id"),
                    GetString(drAccess, "pub_type_name"),
                    GetString(drAccess, "pub_assembly_name")
                    );
                yield return bag;
            }			
        }

        /// <summary>
        /// Gets the operations i.e. what a publisher signals
        /// </summary>
        /// <param name="iPublisherID">A unique object id of the publisher</param>
        /// <param name="publisherType">The publisher type</param>
        /// <param name="iSubscriberID">A unique object id of the subscriber</param>
        /// <param name="subscriberType">The subscriber type</param>
        /// <returns>An enumerator of the operation (i.e. events that the publisher signals to the subscriber</returns>
        public IEnumerable<string> GetOperations(int iPublisherID, Type publisherType, int iSubscriberID, Type subscriberType)
        {
            // Has no application filter, so operations from every application for this publisher
            // and subscriber pair are returned.
            m_strSQL = "SELECT * FROM obj_publisher_subscriber WHERE sub_type_name = '" + subscriberType.FullName + "' AND sub_id = " + iSubscriberID + " AND pub_type_name = '" + publisherType.FullName + "' AND pub_id = " + iPublisherID;
            foreach (System.Data.IDataReader drAccess in Execute())
            {
                // Reads the current row through the reader overload that takes only a column name.
                string strOperation = GetString("operation");
                yield return strOperation;
            }
        }

        /// <summary>
        /// Called by the base class when Execute runs; returns whichever query the last method set.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
