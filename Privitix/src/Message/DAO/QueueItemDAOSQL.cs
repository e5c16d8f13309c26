/*
 * Base DAO for one queue-item row in a table named at construction, keyed by the long column
 * "<table>_id". GetNextItem, GetPendingItem and GetItem fill the row through derived Load methods
 * or an id query. m_CreateItem then asks the subclass for a QueueItem and Inits it with the common
 * columns, or returns null when nothing was loaded. SaveItem loads the row by item ID, applies the
 * status and timestamp rules and lets the subclass add its own columns. It then updates inside a
 * transaction and writes the stored values back into the item. The base int ID and LoadByID are
 * blocked in favour of LongID.
 */
using System;
using System.Text;
using System.Data;

using Privitix.Message;
using Privitix.DAO;

namespace Privitix.Message.DAO
{	
	/// <summary>
	/// Summary description for QueueItemDAOSQL.
	/// </summary>
	public abstract class QueueItemDAOSQL : DAOItem
	{
		/// <summary>
		/// The table name doubles as the prefix of the key column and is used in every id query
		/// below.
		/// </summary>
		private string m_strTableName = null;

		public QueueItemDAOSQL(string strTableName) : this(strTableName, false)
		{
			// Empty
		}

		protected QueueItemDAOSQL(string strTableName, bool bPooled) : base(strTableName, bPooled)
		{
			m_strTableName = strTableName;

			this.ConcurrencyOption = ConcurrencyOption.Optimistic;
		}

		#region Public properties 

		/// <summary>
		/// In the queue item DAO, we only allow LongIDs. Therefore the base/polymorphic ID is not supported.
		/// </summary>
		public override int ID
		{
			get
			{
				throw new NotImplementedException("Please use LongID instead");
			}
		}

		public long LongID
		{
			// For the table "provider_message" this reads the "provider_message_id" column.
			get {return this.GetLong(this.m_strTableName + "_id");}
		}
		#endregion // Public properties

		#region Virtual methods

		/// <summary>
		/// In the queue item DAO, we only allow LongIDs. Therefore the base/polymorphic LoadByID is not supported.
		/// </summary>
		public override void LoadByID(int iID)
		{
			throw new NotImplementedException("Not supported");
		}

		/// <summary>
		/// Every Get method overwrites the DAO's loaded row, so one instance only ever reflects the
		/// item it loaded last.
		/// </summary>
		public virtual QueueItem GetNextItem(int iQueueID, TimeSpan tsFirstRetry, TimeSpan tsRetry, bool bOutgoing, int iDeviceID)
		{
			this.LoadNext(iQueueID, tsFirstRetry, tsRetry, bOutgoing, iDeviceID);
			return this.m_CreateItem();
		}

		public virtual QueueItem GetPendingItem(int iQueueID, bool bOutgoing, int iDeviceID)
		{
			this.LoadPending(iQueueID, bOutgoing, iDeviceID);
			return this.m_CreateItem();
		}

		public virtual QueueItem GetLastIem(int iQueueID, bool bOutgoing, int iDeviceID)
		{
			this.LoadLast(iQueueID, bOutgoing, iDeviceID);
			return this.m_CreateItem();
		}

		public virtual QueueItem GetItem(long longID)
		{
			string strSQL = "SELECT * FROM " + this.m_strTableName + " WHERE " + this.m_strTableName + "_id = " + longID;
			this.Fill(strSQL);
			return this.m_CreateItem();
		}

		/// <summary>
		/// CreateItem runs before Init, so a subclass must build its item from its own columns and
		/// not rely on the common fields being set.
		/// </summary>
		private QueueItem m_CreateItem()
		{
			QueueItem queueItem = null;

			if (!this.IsBaseEmpty)
			{
				queueItem = this.CreateItem();
				queueItem.Init(this.LongID, this.QueueID, this.DeliveryStatus, this.Outgoing,
					this.TimestampQueued, this.TimestampDelivered, this.TimestampLastTry,
					this.RetryCount, this.ClientDeviceID, this.ClientUserID,
					this.SenderUserID, this.ErrorDesc);
			}

			return queueItem;
		}

        /// <summary>
        /// Passing true for bTriedToDeliver means any status other than Pending counts as an
        /// attempt, which stamps the last try and raises the retry count.
        /// </summary>
        public virtual void UpdateItemStatus(QueueItem item, DeliveryStatus status)
        {
            this.SaveItem(item.QueueID, status, item, item.Outgoing, item.ClientDeviceID, item.ClientUserID, item.SenderUserID, true);
        }

        /// <summary>
        /// Requeue an item from a permanent failure
        /// </summary>
        public virtual void RequeueItem(QueueItem item)
		{
			string strSQL = "SELECT * FROM " + this.m_strTableName + " WHERE " + this.m_strTableName + "_id = " + item.ID;
			this.Fill(strSQL);

			if (this.IsBaseEmpty)
				throw new NotFoundException("Item to re-queue not found in database");

			if (this.DeliveryStatus != DeliveryStatus.PermanentFailure)
				throw new InvalidOperationException("Can only requeue an item with status PermanentFailure");

			// A later SaveItem treats a MinValue TimestampQueued as unset and stamps it with the
			// current time.
			this.TimestampQueued = DateTime.MinValue;
			this.TimestampLastTry = DateTime.MinValue;

			this.DeliveryStatus = DeliveryStatus.Queued;

			this.Update();

			// The caller's item is refreshed so it shows Queued and the cleared timestamps.
			item.Init(this.LongID, this.QueueID, this.DeliveryStatus, this.Outgoing,
				this.TimestampQueued, this.TimestampDelivered, this.TimestampLastTry,
				this.RetryCount, this.ClientDeviceID, this.ClientUserID,
				this.SenderUserID, this.ErrorDesc);
		}

		/// <summary>
		/// Creates/Updates an item in the database and updates the item.
		/// </summary>
		/// <remarks>
		/// Follows the pattern of: load - fetch - lock - execute.
		/// </remarks>
		public virtual long SaveItem(int iQueueID, DeliveryStatus status, QueueItem item,
			bool bOutgoing, int iClientDeviceID, int iClientUserID, int iSenderUserID,
			bool bTriedToDeliver)
		{
            // 1. Load from SQL
            string strSQL = "SELECT * FROM " + this.m_strTableName + " WHERE " + this.m_strTableName + "_id = " + item.ID;
            // For an unsaved item (ID 0) no row matches, so the assignments below describe a fresh
            // row.
            this.Fill(strSQL);

            // One shared instant keeps the queued, delivered and last-try stamps of a single save
            // identical.
            DateTime utcNow = DateTime.UtcNow; // to prevent sql function calls

            // 2. Pre-fetch update
            bool bNew = false;
            // Only new items take the client timestamp and a zero retry count. Outgoing ends up as
            // bOutgoing because it is assigned second.
            if (item.ID == 0)
            {
                this.Outgoing = item.Outgoing;
                this.TimestampClient = item.TimestampClient;
                this.RetryCount = 0;
				this.Outgoing = bOutgoing;

                bNew = true;
            }

			this.ClientDeviceID = iClientDeviceID;
			this.ClientUserID = iClientUserID;
			this.SenderUserID = iSenderUserID;
			this.QueueID = iQueueID;
			this.DeliveryStatus = status;

            // The queued time is set once and kept on later saves unless it has been cleared to
            // MinValue.
            if (this.TimestampQueued == DateTime.MinValue)
            {
                this.TimestampQueued = utcNow;
            }

			if (status == DeliveryStatus.Delivered)
            {
				this.TimestampDelivered = utcNow;
            }

            // An item with RetryCount 2 saved as anything but Pending gets RetryCount 3 and a new
            // last-try time. Saving it as Pending leaves both unchanged. The new count comes from
            // the item, not from the stored column.
            if (bTriedToDeliver)
            {
                if (status != DeliveryStatus.Pending)
                {
                    this.TimestampLastTry = utcNow;
                    this.RetryCount = item.RetryCount + 1;
                }
            }

            // 3. additional
			try
			{
				// An InvalidOperationException from the subclass turns the row into
				// PermanentFailure and the save still continues. Any other exception escapes
				// before anything is written.
				this.OnSaveItem(item);
			}
			catch (InvalidOperationException e)
			{
				this.m_SetError(item, e);
			}

            // 4. Transation wrap everything if any needs to be applied.
            // QUERY+EXECUTE ARE NOT SAFE IN AUTOCOMMIT!!!!
            using (AutoTransaction tx = new AutoTransaction())
            {
				// The update, the refresh of the item and OnInsertedItem all run inside one
				// transaction.
				this.Update();

                item.Init(this.LongID, this.QueueID, this.DeliveryStatus, this.Outgoing,
                    this.TimestampQueued, this.TimestampDelivered, this.TimestampLastTry,
                    this.RetryCount, this.ClientDeviceID, this.ClientUserID,
                    this.SenderUserID, this.ErrorDesc);

                // If the insert hook fails, the error is written and committed before the
                // exception is rethrown, so the row remains as PermanentFailure even though the
                // caller sees the exception.
                if (bNew)
                {
                    try
                    {
                        this.OnInsertedItem(item);
                    }
                    catch (Exception e)
                    {
                        this.m_SetError(item, e);

                        this.Update();

                        tx.Commit();
                        throw;
                    }
                }
                tx.Commit();
            }

			return this.LongID;
		}

		/// <summary>
		/// This changes only the item and the DAO fields, so an Update is still needed to store
		/// them. The error text is kept only when HasErrorDesc is true.
		/// </summary>
		private void m_SetError(QueueItem item, Exception exception)
		{
			item.SetError(exception);
			this.DeliveryStatus = DeliveryStatus.PermanentFailure;
			this.ErrorDesc = exception.Message;
		}
		#endregion // Virtual methods

		#region Methods to implement in derived classes

		/// <summary>
		/// Runs after the common fields are set and before Update, so the subclass writes its own
		/// columns into the same row.
		/// </summary>
		protected abstract void OnSaveItem(QueueItem item);


		/// <summary>
		/// Runs only for new rows, after their first Update and inside the save transaction.
		/// </summary>
		protected virtual void OnInsertedItem(QueueItem item)
		{
			// Empty
		}

		/// <summary>
		/// An implementation fills the row for the next due item or leaves it empty, and
		/// GetNextItem builds its result from that.
		/// </summary>
		protected abstract void LoadNext(int iQueueID, TimeSpan tsFirstRetry, TimeSpan tsRetry, bool bOutgoing, int iDeviceID);

		/// <summary>
		/// Gets the next pending 
		/// </summary>
		protected abstract void LoadPending(int iQueueID, bool bOutgoing, int iDeviceID);

		protected abstract void LoadLast(int iQueueID, bool bOutgoing, int iDeviceID);

		protected abstract QueueItem CreateItem();
		#endregion // Methods to implement in derived classes

		#region Protected properties

		protected int ClientDeviceID
		{
			get {return this.GetInteger("client_device_id");}
			set {this.SetIntegerNull("client_device_id", value);}
		}

		protected int ClientUserID
		{
			get {return this.GetInteger("client_user_id");}
			set {this.SetIntegerNull("client_user_id", value);}
		}

		protected int SenderUserID
		{
			get {return this.GetInteger("sender_user_id");}
			set {this.SetIntegerNull("sender_user_id", value);}
		}

		protected int QueueID
		{
			get {return this.GetInteger("queue_id");}
			set {this.SetInteger("queue_id", value);}
		}

		protected DeliveryStatus DeliveryStatus
		{
			get {return (DeliveryStatus) this.GetInteger("delivery_status");}
			set {this.SetInteger("delivery_status", (int) value);}
		}

		protected bool Outgoing
		{
			get {return this.GetBool("outgoing");}
			set {this.SetBool("outgoing", value);}
		}

		protected DateTime TimestampClient
		{
			get {return this.GetUtcDateTime("timestamp_client");}
			set {this.SetUtcDateTime("timestamp_client", value);}
		}

		protected DateTime TimestampQueued
		{
			get {return this.GetUtcDateTime("timestamp_queued");}
			set {this.SetUtcDateTime("timestamp_queued", value);}
		}

		protected DateTime TimestampDelivered
		{
			get {return this.GetUtcDateTime("timestamp_delivered");}
			set {this.SetUtcDateTime("timestamp_delivered", value);}
		}

		protected DateTime TimestampLastTry
		{
			get {return this.GetUtcDateTime("timestamp_last_try");}
			set {this.SetUtcDateTime("timestamp_last_try", value);}
		}

		protected int RetryCount
		{
			get {return this.GetInteger("retry_count");}
			set {this.SetInteger("retry_count", value);}
		}

		/// <summary>
		/// With the default HasErrorDesc of false, reading returns null and writing is ignored.
		/// Only subclasses that override it to true store error_desc.
		/// </summary>
		protected string ErrorDesc
		{
			get
			{
				if (this.HasErrorDesc)
					return this.GetString("error_desc");
				else
					return null;
			}
			set
			{
				if (this.HasErrorDesc)
					this.SetString("error_desc", value);
			}
		}

		protected virtual bool HasErrorDesc
		{
			get {return false;}
		}
		#endregion // Protected properties

	} // end class
} // end namespace
