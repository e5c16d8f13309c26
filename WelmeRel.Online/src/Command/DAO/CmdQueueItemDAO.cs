using System;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Message.DAO;
using WelmeRel.Online.DAO;
using NLog;
using Privitix.Nmea;

namespace WelmeRel.Online.Command.DAO
{
	public abstract class CmdQueueItemDAO : QueueItemDAOSQL
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		private const string TABLE_NAME = "cmd_queue_item";

        /// <summary>
        /// Returns the row-limit clause for the database dialect. It is called twice per query:
        /// once with bMSSQLstyle true, right after SELECT, and once with false, at the end of the
        /// query. The dialect's text must appear in only one of these two places.
        /// </summary>
        protected abstract string TopLimit(int iCount, bool bMSSQLstyle);

        #region Construction

        public CmdQueueItemDAO()
			: base(TABLE_NAME, true)
		{
		}

        #endregion

        #region Override base functionality

        /// <summary>
        /// Loads at most one Pending or Retry item, oldest timestamp_queued first, with
        /// cmd_queue_item_id breaking ties. The value -1 for iQueueID or iDeviceID drops that
        /// filter. Any device that already has a Sending item in the same queue and direction is
        /// skipped, because the left join finds a row for it.
        /// </summary>
        protected override void LoadNext(int iQueueID, TimeSpan tsFirstRetry, TimeSpan tsRetry, bool bOutgoing, int iDeviceID)
        {
            // Comment: The reason to that is required to check timestamp_last_try, is to avoid that messages
            // with the same client_device_id are sent simultaneously to the sender task. It's needed since
            // the initial (entry) filtering of the queue is done outside the sender task however. Remember
            // that the meaning of retry count if set, so it needs to be at least one (here represented as > 0). 
            DateTime dtLastTryRetry = DateTime.UtcNow - tsRetry;	// Cast to a local variable due to race condition.
            // Both cutoffs are taken once from UtcNow before the query text is built, so each one
            // is a fixed instant for this query. Example: with tsRetry of 5 minutes and
            // tsFirstRetry of 30 seconds, an item with retry_count of 1 whose last try was 40
            // seconds ago qualifies through the first-retry cutoff, while one with retry_count of
            // 2 waits until 5 minutes have passed.
            DateTime dtLastTryMaxRetry = DateTime.UtcNow - tsFirstRetry;	// Cast to a local variable due to race condition.

            // Blocks the next message if a message in sending state exists for the same client.
            string sSQL = "SELECT " + TopLimit(1, true) + " cqi.* FROM cmd_queue_item cqi"
                + " LEFT JOIN (SELECT client_device_id FROM cmd_queue_item WHERE delivery_status = " + (int)DeliveryStatus.Pending + " " + ((iQueueID != -1) ? " AND queue_id = " + iQueueID + " " : " ")
                    + "AND outgoing = " + ((bOutgoing) ? "1 " : "0 ") + ") cqi2 ON cqi2.client_device_id = cqi.client_device_id"
                + " WHERE delivery_status IN (" + (int)DeliveryStatus.Queued + "," + (int)DeliveryStatus.QueuedRequiresAck + ")"
                + ((iQueueID != -1) ? " AND queue_id = " + iQueueID + " " : " ")
                + "AND (timestamp_last_try IS NULL OR timestamp_last_try <= " + BuildDateTimeString(dtLastTryRetry) + " OR (retry_count <= 1 AND timestamp_last_try <= " + BuildDateTimeString(dtLastTryMaxRetry) + ")) "
                + ((iDeviceID != -1) ? " AND client_device_id = " + iDeviceID + " " : " ")
                + "AND outgoing = " + ((bOutgoing) ? "1 " : "0 ")
                + "AND cqi2.client_device_id IS NULL "
                + "ORDER BY timestamp_queued, cmd_queue_item_id " + TopLimit(1, false);

            Fill(sSQL);
        }

        protected override void LoadPending(int iQueueID, bool bOutgoing, int iDeviceID)
        {
            string sSQL = "SELECT * FROM cmd_queue_item WHERE queue_id = " + iQueueID + " AND delivery_status = " + (int)DeliveryStatus.Pending + ((iDeviceID != -1) ? " AND client_device_id = " + iDeviceID : "")
                + " AND outgoing = " + ((bOutgoing) ? "1 " : "0 ");

            Fill(sSQL);
        }

        /// <summary>
        /// First looks for the item referred to by cmd_queue.latest_item_id. If that finds nothing,
        /// it falls back to the item with the highest cmd_queue_item_id for this queue, device and
        /// direction. iDeviceID is always used as a filter here, even when it is -1.
        /// </summary>
        protected override void LoadLast(int iQueueID, bool bOutgoing, int iDeviceID)
        {
            string sSQL = null;

            sSQL = "SELECT cqi.* FROM cmd_queue_item cqi INNER JOIN cmd_queue cq ON cqi.cmd_queue_item_id = cq.latest_item_id "
                + "WHERE cq.cmd_queue_id = " + iQueueID + " AND cqi.client_device_id = " + iDeviceID + " AND cqi.outgoing = " + ((bOutgoing) ? "1 " : "0 ");

            Fill(sSQL);

            if (IsBaseEmpty)
            {
                sSQL = "SELECT " + TopLimit(1, true) + " * FROM cmd_queue_item WHERE queue_id = " + iQueueID + " AND client_device_id = " + iDeviceID + " AND outgoing = " + ((bOutgoing) ? "1 " : "0 ")
                        + "ORDER BY cmd_queue_item_id DESC " + TopLimit(1, false);

                Fill(sSQL);
            }
        }

        /// <summary>
        /// Reloads the row by ID and writes back only the progress fields, the error text and the
        /// custom state. Throws NotFoundException if the row no longer exists.
        /// </summary>
        public virtual void FlushProgress(CmdQueueItem cmdItem)
        {
            string sSQL = "SELECT * FROM cmd_queue_item WHERE cmd_queue_item_id = " + cmdItem.ID;
            Fill(sSQL, TABLE_NAME);

            if (IsBaseEmpty)
            {
                throw new NotFoundException("CmdItem unexpectedly not found in database.");
            }

            StepCurrent = cmdItem.StepCurrent;
            StepMax = cmdItem.StepMax;
            StepDesc = cmdItem.StepDesc;
            ErrorDesc = cmdItem.ErrorDesc;
            CustomState = cmdItem.CustomState;

            Update();
        }

        public override void UpdateItemStatus(QueueItem item, DeliveryStatus status)
        {
            // A non-CmdQueueItem becomes null here and throws when Pending is requested.
            CmdQueueItem cqi = item as CmdQueueItem;
            if (status == DeliveryStatus.Pending)
            {
                // If we are already finished handling this item but the status was not updated due to
                // connection issues, update it to Delivered now.
                if (cqi.StepCurrent != 0 && cqi.StepCurrent == cqi.StepMax && cqi.GateCommandName.Substring(0, 1) != "_")
                {
                    status = DeliveryStatus.Delivered;
                }
            }
            base.UpdateItemStatus(item, status);
        }

        #endregion

        #region Property getter/setter

        // These can only used when notified about instertion/update via
        // a call to OnSaveItem i.e. where the Item property has a value set,
        // meaning that it has been initialized in the OnSaveItem call.
        // Order does not matter as long as is equal with CreateItem code

        // PROPERTIES MATCHING TABLE FROM HERE ////

        protected int GateCommandID
        {
            get { return GetInteger("gate_command_id"); }
            set { SetInteger("gate_command_id", value); }
        }

        protected string GateCommandName
        {
            get { return GetString("gate_command_name"); }
            set { SetString("gate_command_name", value); }
        }

        protected int StepCurrent
        {
            get { return GetInteger("step_current"); }
            set { SetInteger("step_current", value); }
        }

        protected int StepMax
        {
            get { return GetInteger("step_max"); }
            set { SetInteger("step_max", value); }
        }

        protected string StepDesc
        {
            get { return GetString("step_desc"); }
            set { SetString("step_desc", value); }
        }

        protected string CustomState
        {
            get { return GetString("custom_state"); }
            set { SetString("custom_state", value); }
        }

        protected int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }

        protected bool Guaranteed
        {
            get { return GetBool("guaranteed"); }
            set { SetBool("guaranteed", value); }
        }
        #endregion

        protected override void OnSaveItem(Privitix.Message.QueueItem item)
        {
            CmdQueueItem cqi = (CmdQueueItem)item;

            // The gate command ID and name are stored from GateCmd, so saving without a command
            // cannot continue.
            if (cqi.GateCmd == null)
                throw new InvalidOperationException(string.Format("cmdItem.GateCmd cannot be null here (command removed while Pending?)"));

            GateCommandID = cqi.GateCmd.ID;
            GateCommandName = cqi.GateCmd.Name;
            StepCurrent = cqi.StepCurrent;
            StepMax = cqi.StepMax;
            StepDesc = cqi.StepDesc;
            ErrorDesc = cqi.ErrorDesc;
            CustomState = cqi.CustomState;
            ApplicationID = cqi.ApplicationID;
            Guaranteed = cqi.Guaranteed;
        }

        /// <summary>
        /// After the insert, the command's sentences are written under the new item ID. Sentences
        /// are read by index until GetSentence returns null.
        /// </summary>
        protected override void OnInsertedItem(Privitix.Message.QueueItem item)
        {
            // Insert sentences.
            CmdQueueItem cqi = (CmdQueueItem)item;
            if (cqi != null && cqi.GateCmd != null)
            {
                CmdArgDAOSQL da = GateDAOFactory.GetDAOFactory().GetCmdArgDAO();
                da.StartNewCommand(item.ID);
                Sentence s = null;
                for (int i = 0; (s = cqi.GateCmd.GetSentence(i)) != null; i++)
                {
                    da.AddSentence(s);
                }
                da.Update();
            }
        }

        protected override QueueItem CreateItem()
        {
            CmdQueueItem cmd = null;

            // Returns null when no row is loaded.
            if (!IsBaseEmpty)
            {
                cmd = new CmdQueueItem(
                    GateCommandID, GateCommandName, StepCurrent, StepMax, StepDesc, CustomState,
                    ApplicationID, Guaranteed);
            }

            return cmd;
        }

        #region Properties

        protected override bool HasErrorDesc
        {
            get { return true; }
        }

		#endregion
	}

    #region CmdQueueItemReaderDAOMySQL

    public class CmdQueueItemReaderDAOMySQL : CmdQueueItemReaderDAO
    {
        public CmdQueueItemReaderDAOMySQL()
        {
        }
    }
    #endregion

    #region CmdQueueItemReaderDAOMSSQL

    public class CmdQueueItemReaderDAOMSSQL : CmdQueueItemReaderDAO
    {
        public CmdQueueItemReaderDAOMSSQL()
        {
        }
    }

    #endregion
}
