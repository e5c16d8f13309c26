/*
 * Persists queue items through a DAO and drives their delivery through an IQueueSender. QueueItem
 * saves a new item and sends it at once when the caller's mode allows, the device has no pending
 * item and the sender is online; otherwise it leaves the item queued for SendQueue. SendQueue
 * repeatedly fetches the next due item, kills expired ones and sends the rest. Items needing an
 * acknowledgement stay Pending until ProcessPendingForDevice or SendPendingItem hands them to the
 * sender's ProcessPending. m_oLock serializes sending, the itemPending cache is trusted only when
 * CachePendingStatus and bQueuePendingStatusKnown are both true, and itemSending lets ResetQueue
 * and AbortQueueItem reach the item being sent.
 */
using System;
using NLog;

using Privitix.DAO;
using Privitix.Message.DAO;
using Privitix.Threading;
using Privitix.Profiling;
using Privitix.Directory;
using System.Threading;
using System.Security.Principal;
using System.Collections.Generic;

namespace Privitix.Message {

	public abstract class Queue : BOItem {
		/// <summary>
		/// Raised by QueueItem before any validation or saving, with the IDs the caller passed.
		/// </summary>
		public delegate void ItemQueuingHandler(Queue queue, QueueItem item, int iClientDeviceID, int iClientUserID, int iSenderUserID);

		public event ItemQueuingHandler ItemQueuing;

		private readonly bool m_bOutgoing			= false;
		/// <summary>
		/// When true, QueueItem asks QueueDAO.IsDuplicate and drops a duplicate without saving it,
		/// returning false.
		/// </summary>
		private readonly bool m_bRemoveDuplicates	= false;

		/// <summary>
		/// Guards sending and the pending cache. Some paths take it without waiting through
		/// Monitor.TryEnter; others use TimedLock, which is given WaitTimeout milliseconds.
		/// </summary>
		private object m_oLock						= new LockObject();

		/// <summary>
		/// Cleared whenever an item's status changes, so the pending item is read again on the next
		/// lookup.
		/// </summary>
		private bool bQueuePendingStatusKnown		= false;
		private QueueItem itemPending				= null;

		private Logger nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// The item inside _SendItem right now, or null; it is read without the lock, so an abort
		/// can reach a send that holds the lock.
		/// </summary>
		private QueueItem itemSending = null;

		protected abstract QueueItemDAOSQL QueueItemDAO { get; }

		protected Queue(bool bOutgoing, bool bRemoveDuplicates) :
			base() {

			m_bOutgoing			= bOutgoing;
			m_bRemoveDuplicates	= bRemoveDuplicates;
		}

		/// <summary>
		/// Determines if queue is an outgoing queue
		/// </summary>
		public bool Outgoing { get { return m_bOutgoing; } }

		/// <summary>
		/// How long time a thread should wait to get a lock
		/// </summary>
		protected virtual int WaitTimeout { get { return 3000; } }

		/// <summary>
		/// If the lock is free, hands the device's pending item to AbortSender. If it is busy,
		/// aborts the item being sent when it belongs to this device, then waits up to one second
		/// for the lock. Either way it then runs SendQueue with AbortSender, zero retry delays and
		/// a 365-day kill span, so each item GetNextItem returns ends in PermanentFailure.
		/// </summary>
		public virtual void ResetQueue(int iDeviceID) {
			bool bUnlock = false;
			try {
				bQueuePendingStatusKnown = false;
				if (!Monitor.TryEnter(m_oLock)) {
					QueueItem sending = itemSending;
					if (sending == null) {
						// The lock is busy but no item is inside _SendItem yet, so there is
						// nothing to abort; the caller must retry.
						throw new TemporaryQueueException("Send Item not set (yet). Try again!");
					} else {
						if (sending.ClientDeviceID == iDeviceID) {
							sending.AbortItem();
						}
					}

					// bUnlock stays false on failure, so finally does not exit a lock this thread
					// never took.
					if (!Monitor.TryEnter(m_oLock, 1000)) {
						throw new TemporaryQueueException("Could not abort all commands. Try again!");
					}
					bUnlock = true;
				} else {
					bUnlock = true;
					ProcessPendingForDevice(new AbortSender(), iDeviceID, null);
				}
				SendQueue(new AbortSender(), new TimeSpan(0), new TimeSpan(0), new TimeSpan(365, 0, 0, 0));

			} finally {
				if (bUnlock) {
					Monitor.Exit(m_oLock);
				}
			}
		}

		/// <summary>
		/// Works without the lock. An item currently being sent is aborted in place. Any other ID
		/// is loaded from the store and marked PermanentFailure whatever its current status, which
		/// also runs its OnPermanentFailure hook.
		/// </summary>
		public virtual void AbortQueueItem(int iDeviceID, int iQueueItemID) {
			if (bQueuePendingStatusKnown && itemPending != null &&
				itemPending.ID == iQueueItemID) {
				bQueuePendingStatusKnown = false;
			}
			QueueItem sending = itemSending;

			if (sending != null && sending.ClientDeviceID == iDeviceID && sending.ID == iQueueItemID) {

				sending.AbortItem();

			} else {
				sending = QueueItemDAO.GetItem(iQueueItemID);
				if (sending != null) {
					sending.SetError(new QueueFatalError("Item was aborted (single)"));
					_UpdateItemStatus(sending, DeliveryStatus.PermanentFailure);
				}

			}

		}

		/// <summary>
		/// Queries weather a client has any pending items
		/// </summary>
		/// <param name="iDevice">ID off client</param>
		/// <returns>If client has any pending items</returns>
		public virtual bool HasPendingMessage(int iDevice) {
			using (TimedLock.Lock(m_oLock, WaitTimeout, "Queue.HasPendingMessage")) {

				// The cache answers only when a subclass turns CachePendingStatus on; otherwise
				// the store is queried.
				if (CachePendingStatus && bQueuePendingStatusKnown) return itemPending != null;
			}
			DAOFactory.EnsureConnection();

			using (TimedLock.Lock(m_oLock, WaitTimeout, "Queue.HasPendingMessage")) {
				return QueueDAO.HasPendingMessage(iDevice, Outgoing);
			}
		}


		/// <summary>
		/// Getts the latest item from a device in the queue
		/// </summary>
		/// <param name="iDeviceID"></param>
		/// <returns></returns>
		public virtual QueueItem GetLatestItem(int iDeviceID) {
			using (TimedLock.Lock(m_oLock, WaitTimeout, "Queue.GetLatestItem")) {
				return QueueItemDAO.GetLastIem(ID, Outgoing, iDeviceID);
			}
		}

		/// <summary>
		/// Queues the message
		/// </summary>
		/// <param name="sender">the Physical send (serial port)</param>
		/// <param name="item">the item that need to be sent</param>
		/// <param name="exeMode">how the item will be sent</param>
		/// <param name="bRequiresAck">if the message requires an ack</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="QueueBusyException"></exception>
		/// <returns></returns>
		public virtual bool QueueItem(IQueueSender sender, QueueItem item, QueueExecuteMode exeMode, bool bRequiresAck, int iClientDeviceID, int iClientUserID, int iSenderUserID) {
			// A PermanentFailure item that already has an ID is requeued in the store and then
			// handled like a new item; any other item with an ID is rejected. Unless the mode is
			// ForceSync, a busy lock means the item is only saved as queued and false is returned.
			// Holding the lock, the item goes out at once only when the mode is not ForceAsync,
			// the device has no pending item and the sender is online. True is returned only when
			// that send succeeds.
			nlog.Info("Queue {1}: {0}", item, QueueDAO.ID);

			bool result = false;
			if (sender == null) throw new ArgumentNullException("sender", "sender is null.");
			if (item == null) throw new ArgumentNullException("item", "item is null.");

			if (ItemQueuing != null) ItemQueuing(this, item, iClientDeviceID, iClientUserID, iSenderUserID);

			bool bItemIsRequeue = false;
			if ((item.ID != 0) && (item.DeliveryStatus == DeliveryStatus.PermanentFailure)) {
				bItemIsRequeue = true;
				QueueItemDAO.RequeueItem(item);
			}
			if (item.ID != 0 && !bItemIsRequeue) { throw new InvalidOperationException("You can only queue a new item. Use SendQueue() for queued items"); }

			bool bIsDuplicate = false;

			if (m_bRemoveDuplicates) {
				try {
					// A failing duplicate check is logged, and the item is treated as new.
					bIsDuplicate = QueueDAO.IsDuplicate(item);
					if (bIsDuplicate) nlog.Info("DUPLICATE! {0}", item);
				} catch (Exception ex) {
					nlog.ErrorException("Could not check duplicate", ex);
				}
			}

			if (!bIsDuplicate) {
				DeliveryStatus initialStatus = bRequiresAck ? DeliveryStatus.QueuedRequiresAck : DeliveryStatus.Queued;


				bool bLockQueue = false;
				bool bQueueItem = false;

				if (exeMode != QueueExecuteMode.ForceSync) {
					if (!Monitor.TryEnter(m_oLock)) {
						// Another thread holds the lock, so the item is saved in its queued status
						// for a later SendQueue run.
						QueueItemDAO.SaveItem(ID, initialStatus, item, Outgoing, iClientDeviceID, iClientUserID, iSenderUserID, false);
						bQueueItem = true;

					} else {
						bLockQueue = true;

					}
				}

				if (!bQueueItem) {
					try {
						string strEventText = null;
						DAOFactory.EnsureConnection();

						using (TimedLock.Lock(m_oLock, WaitTimeout, "Queue.QueueItem")) {

							bool bPending = QueueDAO.HasPendingMessage(iClientDeviceID, Outgoing);
							if (bPending) nlog.Info("Queue {0} has {1} pending item", ID, Outgoing ? "Outgoing" : "Incoming");

							// A new item is about to change the queue's state, so the pending
							// cache is invalidated.
							bQueuePendingStatusKnown = false;

							if (exeMode != QueueExecuteMode.ForceAsync && !bPending) {

								if (sender.IsOnline(this)) {
									QueueItemDAO.SaveItem(ID, DeliveryStatus.Pending, item, Outgoing, iClientDeviceID, iClientUserID, iSenderUserID, false);
									OnNewItem(item);

									result = _SendItem(sender, item, bRequiresAck);

								} else {
									strEventText = "Sender off line.";
									QueueItemDAO.SaveItem(ID, initialStatus, item, Outgoing, iClientDeviceID, iClientUserID, iSenderUserID, false);
									OnNewItem(item);

									QueueItemDAO.UpdateItemStatus(item, initialStatus);
								}

							} else {
								// With a pending item or ForceAsync the item cannot go now, and
								// ForceSync callers get QueueBusyException instead of a queued
								// item.
								if (exeMode == QueueExecuteMode.ForceSync) {
									throw new QueueBusyException(String.Format("Item must be queued, but is not allowed to be queued. ITEM {0}", item));
								}
								QueueItemDAO.SaveItem(ID, initialStatus, item, Outgoing, iClientDeviceID, iClientUserID, iSenderUserID, false);
								OnNewItem(item);
								strEventText = String.Format("Queue {0} item {1} queued", ID, item.ID);
							}
						}
						if (strEventText != null) nlog.Info(strEventText);

					} finally {
						if (bLockQueue) {
							Monitor.Exit(m_oLock);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Requires a non-null item in PermanentFailure that belongs to this queue; the item's own
		/// device, user and sender IDs are reused.
		/// </summary>
		public virtual void RequeueItem(IQueueSender sender, QueueItem item, QueueExecuteMode exeMode, bool bRequiresAck) {
			if (item == null) throw new ArgumentNullException("item", "may not be null");
			if (item.DeliveryStatus != DeliveryStatus.PermanentFailure) throw new InvalidOperationException("Only an item with staus PermanentFailure can be requeued");
			if (item.QueueID != this.ID) throw new InvalidOperationException(String.Format("Item was not original queued to this queue. ID {0} != {1}.", item.QueueID, this.ID));

			this.QueueItem(sender, item, exeMode, bRequiresAck, item.ClientDeviceID, item.ClientUserID, item.SenderUserID);
		}

		/// <summary>
		/// Called when a new item has been saved to the queue
		/// </summary>
		/// <param name="item">the item</param>
		protected virtual void OnNewItem(QueueItem item) {
		}

		/// <summary>
		/// Call this method when a new status is available for this client.
		/// </summary>
		/// 
		/// <param name="bagItem"></param>
		/// 
		/// <returns>
		/// DeliveryStatus.Pending if the item is still pending
		/// The new status if the pending item changes status.
		/// DeliveryStatus.Unknown if no pending item was checked.
		/// </returns>
		public virtual DeliveryStatus CheckFailedPending(QueueItemBag bagItem) {
			// Never waits: if the lock is busy or the device has no pending item, it returns
			// Unknown. Otherwise the pending item's ChangeStatusForPending decides. For a
			// ProviderMessage with RetryCount 2 that is PermanentFailure, which is profiled as
			// resolved and written straight to the DAO, so OnPermanentFailure is not run. A result
			// of Pending is cached when CachePendingStatus is on.
			bool bLock = false;
			DeliveryStatus result = DeliveryStatus.Unknown;

			try {
				if (Monitor.TryEnter(m_oLock)) {
					bLock = true;

					if (HasPendingMessage(bagItem.ClientDeviceID)) {

						QueueItem pendingItem = bQueuePendingStatusKnown ? this.itemPending : QueueItemDAO.GetPendingItem(ID, m_bOutgoing, bagItem.ClientDeviceID);

						if (pendingItem != null) {
							result = pendingItem.ChangeStatusForPending;

							if (result != DeliveryStatus.Pending) {
								if (result == DeliveryStatus.PermanentFailure) {
									ProfilerManager.ProfileErrorWithFileLog(String.Format("Pending Stuck resolved for {0}. New status set to {1}", pendingItem, result));
								}
								QueueItemDAO.UpdateItemStatus(pendingItem, result);
								bQueuePendingStatusKnown = false;

							} else if (CachePendingStatus) {
								this.itemPending = pendingItem;
								this.bQueuePendingStatusKnown = true;
							}
						}
					}

				}

			} finally {
				if (bLock) {
					Monitor.Exit(m_oLock);
				}
			}
			return result;
		}

		protected virtual bool CachePendingStatus { get { return false; } }

		/// <summary>
		/// Handles sending of pending messages
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="iDeviceID"></param>
		/// <param name="oArgument"></param>
		/// <returns></returns>
		public virtual bool ProcessPendingForDevice(IQueueSender sender, int iDeviceID, object oArgument) {
			// Device ID 0 returns false without doing anything. A cached "no pending item" skips
			// both the lock and the store. Otherwise the pending item is reloaded unless the cache
			// already holds one for this device. After _SendPending the cached item is dropped if
			// it has left Pending. Exceptions are logged and yield false.
			bool bResult = false;
			if (sender == null) {
				throw new ArgumentNullException("ProcessPendingForDevice sender == null");
			}

			if (iDeviceID != 0) {
				try {

					bool bLookUp = true;

					if(CachePendingStatus && bQueuePendingStatusKnown) {
						bLookUp = itemPending != null;
					}

					if(bLookUp) {

						using( TimedLock.Lock(m_oLock, WaitTimeout, "Queue.ProcessPendingForDevice") ) {

							if(!(CachePendingStatus && bQueuePendingStatusKnown) || itemPending == null || itemPending.ClientDeviceID != iDeviceID)
								itemPending = QueueItemDAO.GetPendingItem(ID, m_bOutgoing, iDeviceID);

							if(itemPending != null) {
								_SendPending(sender, oArgument, itemPending);
								if(itemPending.DeliveryStatus != DeliveryStatus.Pending)
									itemPending = null;
								bResult = true;
							}
							// Set even when CachePendingStatus is off; every reader also checks
							// CachePendingStatus, so the flag matters only in caching subclasses.
							bQueuePendingStatusKnown = true;
						}
					}
				} catch (Exception ex) {
					nlog.ErrorException("Error executing pending command", ex);
				}
			}
			return bResult;
		}

		/// <summary>
		/// Sends a specific item to the sender. Item must be in status Pending.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="lngQueueItemID"></param>
		/// <param name="oArgument"></param>
		public void SendPendingItem(IQueueSender sender, long lngQueueItemID, object oArgument) {
			// When a cached pending item exists, it must have the requested ID; otherwise the item
			// is loaded by ID. In both cases the item must be in status Pending.
			if(sender == null) {
				throw new ArgumentNullException("ProcessPendingForDevice sender == null");
			}

			using( TimedLock.Lock(m_oLock, WaitTimeout, "SendPendingItem") ) {
				if(bQueuePendingStatusKnown && itemPending != null) {
					if(itemPending.ID != lngQueueItemID) {
						throw new InvalidOperationException("Cache item mismatch item to resend.");
					}
				}
				QueueItem i = (bQueuePendingStatusKnown && itemPending != null) ? itemPending : QueueItemDAO.GetItem(lngQueueItemID);

				if(i == null) {
					throw new NotFoundException("Queue Item not found");
				}

				if(i.DeliveryStatus != DeliveryStatus.Pending) {
					throw new InvalidOperationException("Item is not pending.");
				}

				_SendPending(sender, oArgument, i);
			}
		}

		/// <summary>
		/// An offline sender means no attempt and no error, so only a dirty item is rewritten as
		/// Pending. An acknowledgement makes the item Delivered, and an item with ErrorDesc set
		/// becomes PermanentFailure. These writes go straight to the DAO, bypassing
		/// _UpdateItemStatus and its hooks.
		/// </summary>
		private void _SendPending(IQueueSender sender, object oArgument, QueueItem item) {
			bool bAck = false;
			try {
				if (sender.IsOnline(this)) {
					bAck = sender.ProcessPending(this, item, oArgument);
				}
			} catch (Exception ex) {
				// QueueFatalError, which AbortSender throws, is recorded on the item but not
				// logged.
				if (ex is QueueFatalError) {
				} else {
					nlog.ErrorException(String.Format("Error executing command {0}", item), ex);
				}
				item.SetError(ex);
			}

			if (bAck) {
				QueueItemDAO.UpdateItemStatus(item, DeliveryStatus.Delivered);
				bQueuePendingStatusKnown = false;

			} else if (item.ErrorDesc != null) {
				QueueItemDAO.UpdateItemStatus(item, DeliveryStatus.PermanentFailure); // If pending fails it will not be resend.
				bQueuePendingStatusKnown = false;

			} else {
				if (item.ItemDirty) QueueItemDAO.UpdateItemStatus(item, DeliveryStatus.Pending);
			}
		}
		/// <summary>
		/// Sends items in the queue
		/// </summary>
		/// <param name="sender">The physical sender</param>
		/// <returns>Number of messages proccesed</returns>
		public virtual int SendQueue(IQueueSender sender, TimeSpan tsFirstRetry, TimeSpan tsRetry, TimeSpan tsKill) {
			// Holds the lock for the whole drain and counts every item fetched, killed ones
			// included. The kill test uses TimestampQueued: with a tsKill of one day, an item
			// queued at 10:00 is killed from 10:00 the next day onward. For an offline sender the
			// item's current status is written back, which for Queued also fires
			// OnFailureNotificationRequired.
			if (sender == null) {
				throw new ArgumentNullException("sender is null");
			}

			int iChecked = 0;
			QueueItem item = null;
			bool bRequiresAck = false;

			// Wait for lock ===============================================================================================
			using (TimedLock.Lock(m_oLock, WaitTimeout, String.Format("Queue.SendQueue() ID: {0}", ID))) {

				do {
					// We need to repeat because some items will be set to delyed.
					// If we had ordered them here we would have been stuck with to many
					// repeats.
					item = QueueItemDAO.GetNextItem(ID, tsFirstRetry, tsRetry, m_bOutgoing, -1);

					if (item != null) {

						iChecked++;
						if (item.TimestampQueued + tsKill <= DateTime.UtcNow) {
							string strError = item.ErrorDesc;
							item.SetError(
								new TimeoutException(String.Format("Retry timeout. {0}", strError)));

							_UpdateItemStatus(item, DeliveryStatus.PermanentFailure);

						} else {

							if (sender.IsOnline(this)) {

								nlog.Info("Queue {1} Try sending: {0}", item, QueueDAO.ID);
								bQueuePendingStatusKnown = false;

								// Read before the item is moved to Pending below.
								bRequiresAck = item.DeliveryStatus == DeliveryStatus.QueuedRequiresAck;

								_UpdateItemStatus(item, DeliveryStatus.Pending);
								_SendItem(sender, item, bRequiresAck);

							} else {
								nlog.Info("Sender off line. Will retry later {0}", item);
								_UpdateItemStatus(item, item.DeliveryStatus);

							}
						}
					}
				} while (item != null);
			}
			return iChecked;
		}

		/// <summary>
		/// Updates item status
		/// </summary>
		/// <param name="item"></param>
		/// <param name="status"></param>
		private void _UpdateItemStatus(QueueItem item, DeliveryStatus status) {
			// Only stored items, those with a non-zero ID, can change status. PermanentFailure
			// profiles the error and runs OnPermanentFailure, and Queued runs
			// OnFailureNotificationRequired; other statuses, QueuedRequiresAck included, run no
			// hook. Hook exceptions are logged and swallowed, so the status write above stands.
			if (item != null) {
				if (item.ID == 0) throw new InvalidOperationException("You cannot update status on a new queue item. Use QueueItem() instead");

				QueueItemDAO.UpdateItemStatus(item, status);

				if (status == DeliveryStatus.PermanentFailure) {
					ProfilerManager.ProfileError(String.Format("{0} {1} {2}", item, status, item.ErrorDesc));
					try {
						item.OnPermanentFailure();

					} catch (Exception ex) {
						nlog.ErrorException("OnPermanentFailure failed", ex);
					}

				} else if (status == DeliveryStatus.Queued) {
					try {
						item.OnFailureNotificationRequired();

					} catch (Exception ex) {
						nlog.ErrorException("OnFailureNotificationRequired failed", ex);
					}
				}
			}

		}

		/// <summary>
		/// Called before an item is sent
		/// </summary>
		/// <param name="sender">the physcial send</param>
		/// <param name="item">the item</param>
		/// <param name="bRequiresAck">if the send requires an ack</param>
		protected virtual void OnBeforeSend(IQueueSender sender, QueueItem item, bool bRequiresAck) {
		}

		/// <summary>
		/// Called after an item has been sent
		/// </summary>
		/// <param name="sender">the physcial send</param>
		/// <param name="item">the item</param>
		/// <param name="bRequiresAck">if the send requires an ack</param>
		protected virtual void OnAfterSend(IQueueSender sender, QueueItem item, bool bRequiresAck) {
		}

		/// <summary>
		/// Handles the sending of an item
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="item"></param>
		/// <param name="bRequiresAck"></param>
		private bool _SendItem(IQueueSender sender, QueueItem item, bool bRequiresAck) {
			// Returns true only when sender.Send reports success. Success leaves an item that
			// needs an acknowledgement Pending and marks any other item Delivered; a false return
			// puts the item back in its queued status. QueueFatalError and ThreadAbortException
			// fail the item permanently. Other exceptions do so only when the item was aborted;
			// otherwise the item is requeued and the error profiled.
			bool bResult = false;
			try {
				// Published so ResetQueue and AbortQueueItem can abort this send from another
				// thread; cleared in finally.
				itemSending = item;
				OnBeforeSend(sender, item, bRequiresAck);

				if (sender.Send(this, item)) {

					bResult = true;

					if (bRequiresAck) {
						_UpdateItemStatus(item, DeliveryStatus.Pending);

					} else {
						_UpdateItemStatus(item, DeliveryStatus.Delivered);
					}

				} else {
					nlog.Info("Message not delivered");

					if (bRequiresAck) {
						_UpdateItemStatus(item, DeliveryStatus.QueuedRequiresAck);
					} else {
						_UpdateItemStatus(item, DeliveryStatus.Queued);
					}
				}
			} catch (QueueFatalError ex) {
				item.SetError(ex);
				_UpdateItemStatus(item, DeliveryStatus.PermanentFailure);

			} catch (ThreadAbortException) {
				item.SetError(new QueueFatalError("Item was aborted (while running)"));
				_UpdateItemStatus(item, DeliveryStatus.PermanentFailure);

			} catch (Exception ex) {
				// AuthenticationException is recorded on the item but not logged.
				if (ex is AuthenticationException) {
				} else {
					nlog.ErrorException(String.Format("Failed sending {0}", item), ex);
				}
				item.SetError(ex);
				if (item.Aborted) {
					_UpdateItemStatus(item, DeliveryStatus.PermanentFailure);

				} else {
					_UpdateItemStatus(item, bRequiresAck ? DeliveryStatus.QueuedRequiresAck : DeliveryStatus.Queued);
					ProfilerManager.ProfileError(String.Format("(Queue will retry) {0}", ex.Message));
				}
			} finally {
				itemSending = null;
				// Runs on every path, failures included.
				OnAfterSend(sender, item, bRequiresAck);
			}
			return bResult;
		}

		/// <summary>
		/// Null when DaoBaseObject is not a QueueDAOSQL.
		/// </summary>
		protected QueueDAOSQL QueueDAO { get { return DaoBaseObject as QueueDAOSQL; } }


		/// <summary>
		/// Counts queued and uncompleted outgoing messages since a certain date
		/// </summary>
		/// <param name="strClientAddress">Address to count messages for</param>
		/// <param name="dtSince">Start for count messages</param>
		/// <returns></returns>
		public int CountQueuedOutgoingItemsSince(string strClientAddress, DateTime dtSince) {
			return QueueDAO.CountQueuedOutgoingItemsSince(strClientAddress, dtSince);
		}

		/// <summary>
		/// Reports itself online so every item reaches Send or ProcessPending. The QueueFatalError
		/// they throw is turned into PermanentFailure by _SendItem and _SendPending.
		/// </summary>
		private class AbortSender : IQueueSender {
			#region IQueueSender Members

			public bool Send(Queue queue, QueueItem item) {
				throw new QueueFatalError("Item was aborted (multi)");
			}

			public bool ProcessPending(Queue queue, QueueItem item, object oArgument) {
				throw new QueueFatalError("Item was aborted (multi)");
			}

			public bool IsOnline(Queue queue) {
				return true;
			}

			#endregion
		}
	}
}
