/*
 * Persistent command queue for each device, cached in a static hashtable so that every device ID
 * maps to one shared instance. ID -1 gives an uncached queue covering all outgoing commands.
 * Construction loads the device's queue row, or creates it when the row is missing. Around each
 * send, an outgoing command is initialised with its queue item and its progress callback is wired
 * to persist item progress, then unwired after the send. The class also finds the next device with
 * pending commands, aborts items and requeues them.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Message.DAO;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.DAO;
using Privitix.Threading;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command.Outgoing;
using Privitix.DAO;

namespace WelmeRel.Online.Command
{
    public class CmdQueue:Queue
    {
        /// <summary>
        /// Maps device ID to CmdQueue. Every read and write goes through m_rwQueues.
        /// </summary>
        static System.Collections.Hashtable m_hashQueues = new System.Collections.Hashtable();
        static System.Threading.ReaderWriterLock m_rwQueues = new System.Threading.ReaderWriterLock();

        public static CmdQueue GetQueue(int iDeviceID)
        {
            CmdQueue queue = null;

            // A queue cannot have deviceID = 0;
            if (iDeviceID == 0)
            {
                // Device ID 0 is rejected because 0 is never a stored device.
                // GetNextDeviceWithQueuedCommands uses 0 to mean no device.
                throw new ArgumentException("CmdQueue.GetQueue() iDevice may not be '0'. You can only request a queue for a device in the database");
            }
            
            if (iDeviceID == -1)
            {
                // The all-devices queue is built fresh on each call and never cached.
                queue = new CmdQueue(-1);
            }
            else
            {
                using (TimedReaderWriterLock.ReaderLock(m_rwQueues, "CmdQueue.GetQueue read"))
                {
                    queue = (CmdQueue)m_hashQueues[iDeviceID];
                }

                if (queue == null)
                {
                    // The queue is built outside the writer lock, so its database work is not done
                    // while holding the lock. The second lookup below then keeps only one instance
                    // per ID in the cache.
                    queue = new CmdQueue(iDeviceID);
                    using (TimedReaderWriterLock.WriterLock(m_rwQueues, "CmdQueue.GetQueue new"))
                    {
                        CmdQueue queueDouble = (CmdQueue)m_hashQueues[iDeviceID];
                        if (queueDouble != null)
                        { 
                            // Another thread already created the queue. Use that instead.
                            queue = queueDouble;
                        }
                        else
                        {
                            m_hashQueues[iDeviceID] = queue;
                        }
                    }
                }
            }

            return queue;
        }
        /// <summary>
        /// After clearing, later GetQueue calls build and cache new instances.
        /// </summary>
        public static void ClearCache()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwQueues, "CmdQueue.ClearCache"))
            {
                m_hashQueues.Clear();
            }
        }


        private CmdQueue(int iClientDeviceID) : base(true, false)
        {
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetCmdQueueDAO());

            if (iClientDeviceID == -1)
            {
                // Not a queue per device - a command queue for all outgoing commands
            }
            else
            {
                try
                {
                    // Loading and falling back to creation on NotFoundException avoids a separate
                    // existence query.
                    m_DAO.LoadByDeviceID(iClientDeviceID);
                }
                catch (NotFoundException)
                {
                    // The queue does not exist. Instead of performing a check first we try to create it.

                    m_DAO.DeviceID = iClientDeviceID;
                    // Persists a new queue row for the device ID just set.
                    m_DAO.Update();
                }
            }
        }


        #region Properties
        public int DeviceID
        {
            get { return m_DAO.DeviceID; }
        }
        #endregion

        #region Protected
        /// <summary>
        /// Writes progress reported by an outgoing command through the item DAO. Null items are
        /// ignored.
        /// </summary>
        void outCmd_FlushProgress(OutgoingCmd outCmd, CmdQueueItem cmdItem)
        {
            if (cmdItem != null)
            {
                CmdQueueItemDAO cmdItemDAO = QueueItemDAO as CmdQueueItemDAO;
                cmdItemDAO.FlushProgress(cmdItem);
            }
        }
        /// <summary>
        /// LatestItemID is written and persisted on every new command item.
        /// </summary>
        protected override void OnNewItem(QueueItem item)
        {
            // Update the queue with the ID of the item, used to fast load timer
            CmdQueueItem cmdItem = item as CmdQueueItem;
            if (cmdItem != null)
            {
                this.m_DAO.LatestItemID = cmdItem.ID;
                this.Update();
            }
        }

        protected override void OnBeforeSend(IQueueSender sender, QueueItem item, bool bRequiresAck)
        {
            CmdQueueItem cmdItem = item as CmdQueueItem;
            OutgoingCmd outCmd = (cmdItem != null) ? (cmdItem.GateCmd as OutgoingCmd) : null;
            if (outCmd != null)
            {
                outCmd.Init(cmdItem);

                // Subscribed here and removed in OnAfterSend. Removing with a new delegate
                // instance works because delegates compare equal by target and method.
                outCmd.FlushProgress += new OutgoingCmd.FlushProgressHandle(outCmd_FlushProgress);
            }
        }

        protected override void OnAfterSend(IQueueSender sender, QueueItem item, bool bRequiresAck)
        {
            CmdQueueItem cmdItem = item as CmdQueueItem;
            OutgoingCmd outCmd = (cmdItem != null) ? (cmdItem.GateCmd as OutgoingCmd) : null;
            if (outCmd != null)
            {
                outCmd.FlushProgress -= new OutgoingCmd.FlushProgressHandle(outCmd_FlushProgress);
            }
        }
        // Overload to cache for performance
        protected override bool CachePendingStatus
        {
            get { return true; }
        }
        
        #endregion

        #region Public
        /// <summary>
        /// Returns the client device of the next due outgoing item, or 0 when none is due.
        /// </summary>
        public int GetNextDeviceWithQueuedCommands(TimeSpan tsFirstRetry, TimeSpan tsRetry)
        {
            QueueItem item = QueueItemDAO.GetNextItem(-1, tsFirstRetry, tsRetry, Outgoing, -1);
            int iDeviceID = (item != null) ? item.ClientDeviceID : 0;

            return iDeviceID;
        }

        public override void AbortQueueItem(int iDeviceID, int iQueueItemID)
        {
            base.AbortQueueItem(iDeviceID, iQueueItemID);

            // After an abort, the manager is told to run any items that are now ready.
            CmdQueueManager.Manager.ExecuteNewItems();
        }

        public virtual void RequeueItem(IQueueSender sender, long lngQueueItemID)
        {
            // The as-cast turns a missing item, or one that is not a CmdQueueItem, into a
            // NotFoundException.
            CmdQueueItem item = QueueItemDAO.GetItem(lngQueueItemID) as CmdQueueItem;
            if (item == null)
                throw new NotFoundException("Command Item not found");

            OutgoingCmd cmd = item.GateCmd as OutgoingCmd;
            if (cmd == null)
                throw new NotFoundException("GateCommand could not be created.");

            // The command's own execute mode and acknowledgement requirement decide how the item
            // is requeued.
            base.RequeueItem(sender, item, cmd.QueueExecuteMode, cmd.RequiresAck);
        }

        #endregion

        #region Protected

        /// <summary>
        /// Yields null if the base queue DAO is not a CmdQueueDAOSQL.
        /// </summary>
        private CmdQueueDAOSQL m_DAO
        {
            get { return base.QueueDAO as CmdQueueDAOSQL; }
        }

        protected override QueueItemDAOSQL QueueItemDAO
        {
            get { return GateDAOFactory.GetDAOFactory().GetCmdQueueItemDAO(); }
        }

        public override string ToString()
        {
            return string.Format("CmdQueueID {0} DeviceID {1}", ID, DeviceID);
        }
        #endregion
    }
}
