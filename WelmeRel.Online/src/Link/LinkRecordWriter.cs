using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Link;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Link.DAO;
using Privitix.Threading;
using System.Threading;
using NLog;

namespace WelmeRel.Online.Link
{
	/// <summary>
	/// Business object over one link record row; instances hold a single DAO loaded by ID or filled
	/// by Add, and persist on Update.
	/// </summary>
	internal class LinkRecordWriter : BOItem
	{
		protected LinkRecordWriter()
		{
			SetDaoObject(GateDAOFactory.GetDAOFactory().GetLinkRecordWriterDAO());
		}
		protected virtual LinkRecordWriterDAOSQL DAO
		{
			get
			{
				return (LinkRecordWriterDAOSQL) DaoBaseObject;
			}
		}

		/// <summary>
		/// Deletes directly through a fresh DAO, outside any instance state; callers supply the
		/// transaction.
		/// </summary>
		protected static void RemoveRecords(int iApplicationID, int iNamespaceID, IEnumerable<int> arrUserIDs, IEnumerable<int> arrLinkIDs, int iLinkTypeID, DateTime dtFrom, DateTime dtTo)
		{
			LinkRecordWriterDAOSQL DAO = GateDAOFactory.GetDAOFactory().GetLinkRecordWriterDAO();
			DAO.RemoveRecords(iApplicationID, iNamespaceID, arrUserIDs, arrLinkIDs, iLinkTypeID, dtFrom, dtTo);
		}

		/// <summary>
		/// Recomputes End for every record whose End falls in the window, so that removals inside
		/// it no longer define those ends.
		/// </summary>
		protected static void UpdateRecordEnds(int iApplicationID, int iNamespaceID, DateTime dtEndFrom, DateTime dtEndTo)
		{
			LinkRecordReader reader = new LinkRecordReader();
			
			foreach (LinkRecord r in reader.GetRecordsEndingWithinPeriod(iApplicationID, iNamespaceID, dtEndFrom, dtEndTo))
			{
				// A new writer per record because each writer wraps exactly one loaded row.
				LinkRecordWriter writer = new LinkRecordWriter();
				writer.LoadByID(r.ID);

				writer.DAO.End = reader.GetMaxEnd(r.Namespace.ID, r.UserID, r.LinkID, r.LinkableType, r.Timestamp);
				writer.Update();
			}
		}

		/// <summary>
		/// Writes one record and closes the records it supersedes inside a single transaction;
		/// nothing is kept unless Commit is reached.
		/// </summary>
		public static void AddRecord(LinkRecord rec)
		{
			using (AutoTransaction tran = new AutoTransaction())
			{
				LinkRecordReader reader = new LinkRecordReader();

				// Target object
				if (rec.LinkID > 0)
				{
					// Only looked up when the record targets a specific item; LinkID 0 means the
					// user is linked to nothing.
					LinkRecord existing = reader.GetContainerAtTimestamp(rec.Namespace.ID,
							rec.LinkID, rec.LinkableType, rec.Timestamp, false, null);

					// Same user, old record must not be removed if we are removing (that would e.g. remove
					// the traker's partial assignment list that we want to continue with)
					if ((existing.ID > 0 && rec.Action == LinkAction.Remove) 
						|| (rec.Action == LinkAction.None && existing.UserID == rec.UserID))
					{
						// Remove any old record of driver transferring his assign list to link
						// if any
						LinkRecordWriter writer = new LinkRecordWriter();
						// Ending at the new timestamp closes the existing container rather than
						// deleting it, so its history stays.
						writer.LoadByID(existing.ID);
						writer.DAO.End = rec.Timestamp;
						writer.Update();
					}
				}

				// Insert happens before closing the user's active records so that the new row's
				// own End is computed first.
				LinkRecordWriter newWriter = new LinkRecordWriter();
				newWriter.Add(rec);
				newWriter.Update();

				// Set current linked object to break time for all objects other than the added one
				if (rec.LinkID == 0)
				{
					LinkRecord[] activeList = new List<LinkRecord>(reader.GetActiveLinkRecordsAtTimestamp(rec.Namespace.ID, rec.UserID, rec.Timestamp, false, false, null)).ToArray();
					for (int i=0; i<activeList.Length; i++)
					{
						LinkRecordWriter writer = new LinkRecordWriter();
						writer.LoadByID(activeList[i].ID);
						writer.DAO.End = rec.Timestamp;
						writer.Update();
					}
				}

				tran.Commit();
			}
		}

		/// <summary>
		/// Copies the record into this writer's DAO; nothing is stored until Update is called.
		/// </summary>
		protected void Add(LinkRecord record)
		{
			DAO.UserID = record.UserID;
			DAO.LinkID = record.LinkID;
			DAO.LinkableType = record.LinkableType;
			DAO.Timestamp = record.Timestamp;
			DAO.Action = record.Action;
			DAO.Namespace = record.Namespace;

			// End is set as the minimum timestamp of the records that follow at the time
			// of insertion
			if (record.Action == LinkAction.Remove)
				DAO.End = new LinkRecordReader().GetMaxEnd(record.Namespace.ID,
					record.UserID, record.LinkID, record.LinkableType, record.Timestamp);
			else
				// All records added except Removed can only be active
				DAO.End = record.Timestamp;
		}
	}


    /// <summary>
    /// Queue based inserter of link records. Add operations can't be mixed with delete operations 
    /// in the sense that they are not coherent.
    /// For instance it wouldn't make sense (would force wrong recreation of backup tables) to have a 
    /// delete statement surrounded by add statements.
    /// Removal order is kept and operations will remain atomic with transactions. 
    /// </summary>
    internal class QueuedLinkRecordWriter : LinkRecordWriter
    {
        /// <summary>
        /// Upper bound a caller of RemoveRecords waits for its removal; 120000 ms is two minutes.
        /// </summary>
        private static readonly int TIMEOUT = 120000; //ms
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private static object m_oLock = new object();
        private enum Operation { NOP, Add, Remove };
        /// <summary>
        /// Which queue the worker drains next; Remove takes priority over Add until the removal
        /// queue is empty.
        /// </summary>
        private static Operation m_operation = Operation.NOP;
        
        private static Queue<LinkRecord> m_queueRecordsToAdd = new Queue<LinkRecord>();
        
        // we need to store different delegates with different signatures.
        // therefore the remove storage is of different type
        private delegate void DBActionHandler();
        private static Queue<DBActionHandler> m_queueRemovalDelegates = new Queue<DBActionHandler>();
        
        private static ManualResetEvent m_evPending = new ManualResetEvent(false);

        /// <summary>
        /// Cleared by Finish; the worker reads it under the lock and stops after its current pass.
        /// </summary>
        private static bool m_bStarted = true;

        /// <summary>
        /// Queues one worker on the thread pool; calling it again starts another worker over the
        /// same queues.
        /// </summary>
        public static void Start()
        {
            m_bStarted = true;
            ThreadPool.QueueUserWorkItem(m_asyncWrite);
        }

        /// <summary>
        /// Waits for the lock without timeout so the stop request cannot be lost, then wakes the
        /// worker so it sees the flag.
        /// </summary>
        public static void Finish()
        {
            using (TimedLock.Lock(m_oLock, -1))
            {
                // stopping
                m_bStarted = false;
                m_evPending.Set();
            }
        }

        /// <summary>
        /// Removes records async. Blocks until removal is done.
        /// </summary>
        public static void RemoveRecords(int iApplicationID, int iNamespaceID, 
            IEnumerable<int> arrUserIDs, IEnumerable<int> arrLinkIDs, int iLinkableTypeID, 
            DateTime dtFrom, DateTime dtTo, bool bUpdateEnds)
        {
            // process removeal in separate thread and block until done
            using (AutoResetEvent evRemoved = new AutoResetEvent(false))
            {
                Exception removalError = null;
                using (TimedLock.Lock(m_oLock))
                {
                    // Captures all arguments; the delegate runs later on the worker thread within
                    // its own transaction.
                    m_queueRemovalDelegates.Enqueue(delegate
                    {
                        using (AutoTransaction tran = new AutoTransaction())
                        {
                            try
                            {
                                RemoveRecords(iApplicationID, iNamespaceID,
                                      arrUserIDs, arrLinkIDs, iLinkableTypeID,
                                      dtFrom, dtTo);

                                if (bUpdateEnds)
                                {
                                    // The removed ones might have been responsible for "Ends" on active records.
                                    // We need to update that.
                                    UpdateRecordEnds(iApplicationID, iNamespaceID,
                                        dtFrom, dtTo);
                                }

                                // Signalled after Commit, so the caller resumes only once the
                                // removal is persisted.
                                tran.Commit();
                                evRemoved.Set();
                            }
                            catch (ObjectDisposedException)
                            {
                                // the finish command was issued and the transaction is closed
                            }
                            catch (Exception e)
                            {
                                // Handed to the waiting caller rather than thrown to the worker,
                                // which would retry the failing removal at once and forever.
                                removalError = e;
                                try { evRemoved.Set(); } catch (ObjectDisposedException) { /* the caller timed out */ }
                            }
                        }
                    });

                    // Switching to Remove even mid-add makes the worker finish queued removals
                    // before taking further adds.
                    m_operation = Operation.Remove;
                    m_evPending.Set();
                }

                // The enqueued delegate stays queued after a timeout and may still run later.
                if (!evRemoved.WaitOne(TIMEOUT))
                    throw new TimeoutException("RemoveRecords timed out.");
                if (removalError != null)
                    throw new InvalidOperationException("RemoveRecords failed.", removalError);
            }
        }

        /// <summary>
        /// Async add.
        /// </summary>
        public static bool AddRecord(LinkRecord rec)
        {
            try
            {
                using (TimedLock.Lock(m_oLock))
                {
                    m_queueRecordsToAdd.Enqueue(rec);

                    if (m_operation == Operation.NOP)
                    {
                        m_operation = Operation.Add;
                    }
                    m_evPending.Set();
                }

                return true;
            }
            catch (LockTimeoutException e)
            {
                m_nlog.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Worker loop: each pass takes one item under the lock, runs it outside the lock, and
        /// exits the inner loop once both queues are empty.
        /// </summary>
        protected static void m_asyncWrite(object oState)
        {
            bool bStarted = true;

            while (bStarted && m_evPending.WaitOne())
            {
                while (true)
                {
                    LinkRecord rec = default(LinkRecord);
                    DBActionHandler removeDelegate = null;

                    try
                    {
                        Operation currentOperation;

                        using (TimedLock.Lock(m_oLock))
                        {
                            bStarted = m_bStarted; // pick this up while we have a lock

                            // Reset under the same lock as the queue checks, so a Set from a
                            // producer after this point wakes the next wait.
                            m_evPending.Reset();

                            if (m_operation == Operation.Remove)
                            {
                                if (m_queueRemovalDelegates.Count > 0)
                                {
                                    removeDelegate = m_queueRemovalDelegates.Dequeue();
                                }
                                else
                                {   // keep looping until 1. finished remove queue or 2. finished add queue
                                    // Removals exhausted: fall through to the add queue in the
                                    // same pass.
                                    m_operation = Operation.Add;
                                }
                            }
                            if(m_operation == Operation.Add)
                            {
                                if (m_queueRecordsToAdd.Count > 0)
                                {
                                    rec = m_queueRecordsToAdd.Dequeue();
                                }
                                else
                                    m_operation = Operation.NOP;
                            }

                            // Snapshot taken under the lock; the rest of the pass acts on this
                            // value even if producers change m_operation.
                            currentOperation = m_operation;
                        }

                        if (currentOperation == Operation.NOP)
                            break;
                        
                        try
                        {
                            // Every round trip started here is closed in the finally below,
                            // including on failure.
                            DAOFactory.StartRoundTrip(DAOFactory.PoolID.Queue);

                            if (currentOperation == Operation.Add)
                            {
                                LinkRecordWriter.AddRecord(rec);
                            }
                            else
                            { // remove
                                removeDelegate();
                            }
                        }
                        catch
                        {   // put back on queue. Keep time order
                            using (TimedLock.Lock(m_oLock, -1))
                            {
                                if (currentOperation == Operation.Add)
                                {
                                    Queue<LinkRecord> queueRetry = new Queue<LinkRecord>();
                                    queueRetry.Enqueue(rec);
                                    foreach (LinkRecord queued in m_queueRecordsToAdd)
                                        queueRetry.Enqueue(queued);
                                    m_queueRecordsToAdd = queueRetry;
                                    // if switched to add now then set flag
                                    m_evPending.Set();
                                }
                                else if(currentOperation == Operation.Remove)
                                    m_queueRemovalDelegates.Enqueue(removeDelegate);
                            }
                            // Rethrown only to reach the outer handler, which logs it and keeps
                            // the worker looping.
                            throw;
                        }
                        finally
                        {
                            DAOFactory.EndRoundTrip("QueuedLinkRecordWriter");
                        }
                    }
                    catch (Exception e)
                    {
                        m_nlog.Error(e);
                    }
                } // while
            } // while m_evPending
        }
    }
}
