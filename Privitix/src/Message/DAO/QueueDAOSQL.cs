/*
 * Loads one queue row by ID and runs set-based status changes on that queue's items. The changes
 * check for a pending item, return items to Queued and mark pending items Delivered. Each change
 * is scoped to one device, one direction and this queue's loaded ID. Subclasses supply the queue
 * and item table names and a duplicate check. The item methods use this.ID, so a queue must be
 * loaded before they are called.
 */
using Privitix.DAO;
using System;
using System.Collections.Generic;

namespace Privitix.Message.DAO
{
	/// <summary>
	/// Summary description for QueueDAOSQL.
	/// </summary>
	public abstract class QueueDAOSQL : Privitix.DAO.DAOItem
    {
        #region Constructor

        public QueueDAOSQL()
            : this(false)
        {
            // Empty
        }

        protected QueueDAOSQL(bool bPooled)
            : base(null, bPooled)
        {
            // This calls the abstract QueueTableName while the derived constructor has not yet
            // run, so overrides must not depend on fields set there.
            this.AddTable(this.QueueTableName);
        }

        #endregion Constructor

        #region Overrides

        public override void LoadByID(int iID)
        {
            string strSQL = "SELECT * FROM cmd_queue WHERE cmd_queue_id = " + iID;
            this.Fill(strSQL);

            // An empty result raises NotFoundException, so after a normal return the row is known
            // to be loaded.
            if (this.IsBaseEmpty)
                throw new NotFoundException(String.Format("Queue ID {0} not found", iID));
        }

        #endregion Overrides

        #region Public methods

        public virtual int CountQueuedOutgoingItemsSince(string strClientAddress, DateTime dtSince)
        {
            // The method is currently not implemented
            return 0;
        }

        public virtual bool HasPendingMessage(int iDevice, bool bOutgoing)
		{
			string strCommand = "SELECT COUNT(*) FROM " + this.QueueItemTableName + " WHERE client_device_id = " + iDevice + 
                " AND outgoing = " + (bOutgoing ? "1 " : "0 ") +
				" AND queue_id = " + this.ID + 
                " AND delivery_status = " + (int)DeliveryStatus.Pending;

			object objValue = this.ExecuteScalar(strCommand);
			// Going through ToString handles any numeric type the driver returns for COUNT(*).
			int iCount = Int32.Parse(objValue.ToString());

			return iCount > 0;
		}

		/// <summary>
		/// Every status except Pending, Delivered and Queued is set back to Queued, so for example
		/// a PermanentFailure item is retried. Pending and delivered items are left alone.
		/// </summary>
		public virtual void ResetQueue(int iDevice, bool bOutgoing)
		{
			// Reset queue status
			string strCommand = "UPDATE " + this.QueueItemTableName + " SET delivery_status = " + (int)DeliveryStatus.Queued + 
                " WHERE client_device_id = " + iDevice + 
                " AND outgoing = " + (bOutgoing ? "1 " : "0 ") +
				" AND queue_id = " + this.ID + 
                " AND delivery_status NOT IN (" + (int)DeliveryStatus.Pending + "," + (int)DeliveryStatus.Delivered + "," + (int)DeliveryStatus.Queued + ")";
                
			this.ExecuteNonQuery(strCommand);
		}

		/// <summary>
		/// Returns false when the device had no pending item in this queue and direction, for
		/// example because it was already marked.
		/// </summary>
		public virtual bool MarkDelivered(int iDevice, bool bOutgoing)
		{
			string strCommand = "UPDATE " + this.QueueItemTableName + " SET delivery_status = " + (int)DeliveryStatus.Delivered + 
				" WHERE client_device_id = " + iDevice + " AND queue_id = " + this.ID + 
				" AND delivery_status = " + (int)DeliveryStatus.Pending + 
                " AND outgoing = " + (bOutgoing ? "1 " : "0 ");

			return (this.ExecuteNonQuery(strCommand) > 0);
		}
		#endregion // Public methods

		#region Abstract methods/properties

		protected abstract string QueueTableName { get; }

		protected abstract string QueueItemTableName { get; }

        public abstract bool IsDuplicate(QueueItem item);

		#endregion // Abstract methods/properties

	} // end class
} // end namespace
