using System;
using System.Collections.Generic;
using NLog;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Email;

namespace WelmeRel.Online.Command.Outgoing
{
	/// <summary>
	/// Base of commands sent to a device. The command is queued on the target device's CmdQueue;
	/// Commit sends it (SendToDevice) and, when RequiresAck, PendingCommit receives the device's
	/// answers until it returns true. Progress (steps and a custom state) is kept on the queue
	/// item.
	/// </summary>
	public abstract class OutgoingCmd : GateCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Raised by DoFlushProgress so the queue can save the progress while the command runs.
		/// </summary>
		public delegate void FlushProgressHandle(OutgoingCmd outCmd, CmdQueueItem cmdItem);

		public event FlushProgressHandle FlushProgress;

		private NmeaConnection m_connOutgoing = null;
		private Device m_devTarget = null;
		private ROUTE m_route = null;
		private CmdQueueItem m_cmdItem = null;
		private long m_lngCmdQueueItemID = 0;
		private int m_iClientDeviceID = 0;
		private int m_iClientUserID = 0;

		private int m_iStepCurrent = 0;
		private int m_iStepMax = 0;
		private string m_strStepDesc = null;
		private string m_strCustomState = null;

		protected OutgoingCmd()
			: base()
		{
		}

		#region Init

		/// <summary>
		/// Sets the connection the command came in on, the FRCMD, the connection towards the device,
		/// the route and the target device. A null argument keeps the value already set.
		/// </summary>
		public virtual void Init(NmeaConnection connIncoming, FRCMD frcmd, NmeaConnection connOutgoing, ROUTE route, Device devTarget)
		{
			base.Init(connIncoming, frcmd);

			if (connOutgoing != null)
				m_connOutgoing = connOutgoing;

			if (route != null)
				m_route = route;

			if (devTarget != null)
			{
				m_devTarget = devTarget;
				m_iClientDeviceID = devTarget.ID;
				m_iClientUserID = devTarget.DeviceOwnerID;
			}
			else if (m_iClientDeviceID == 0 && m_route != null && m_route.IsReceiverType("device"))
			{
				int.TryParse(m_route.ReceiverID, out m_iClientDeviceID);
			}
		}

		/// <summary>
		/// Takes the queue item the command runs as: its ID, target device and user, and the progress
		/// saved so far.
		/// </summary>
		public virtual void Init(CmdQueueItem cmdItem)
		{
			if (cmdItem == null)
				return;

			m_cmdItem = cmdItem;
			m_lngCmdQueueItemID = cmdItem.ID;

			if (cmdItem.ClientDeviceID != 0 && cmdItem.ClientDeviceID != m_iClientDeviceID)
			{
				m_iClientDeviceID = cmdItem.ClientDeviceID;
				m_devTarget = null;
			}
			if (cmdItem.ClientUserID != 0)
				m_iClientUserID = cmdItem.ClientUserID;

			m_iStepCurrent = cmdItem.StepCurrent;
			m_iStepMax = cmdItem.StepMax;
			m_strStepDesc = cmdItem.StepDesc;
			m_strCustomState = cmdItem.CustomState;
		}

		#endregion

		#region Execution

		/// <summary>
		/// Sends the answer to the sender: an FRRET with the queue item ID as parameter 0. A command
		/// that needs no acknowledge is completed here.
		/// </summary>
		public override void Commit()
		{
			if (!RequiresAck)
				Completed();

			SendReply(m_lngCmdQueueItemID.ToString());
		}

		/// <summary>
		/// Called instead of Commit when the command was queued and not sent at once: the sender gets
		/// the FRRET with the queue item ID. The protocol starts the queue manager for a DoNotCare
		/// command; a ForceAsync one starts it here, to run when the queuing transaction is done.
		/// </summary>
		public virtual void CommitAsync()
		{
			SendReply(m_lngCmdQueueItemID.ToString());
			if (QueueExecuteMode == QueueExecuteMode.ForceAsync)
				CmdQueueManager.Manager.ExecuteNewItems();
		}

		/// <summary>
		/// Called with data from the device while the command is pending. Returns true when the
		/// command is acknowledged and done; the base accepts any answer.
		/// </summary>
		public virtual bool PendingCommit(object oDeviceData, string strCustomState)
		{
			Completed();
			return true;
		}

		/// <summary>
		/// Marks the command as done and calls DoCompleted with the queue item.
		/// </summary>
		public void Completed()
		{
			if (m_iStepMax > 0 && m_iStepCurrent < m_iStepMax)
				m_iStepCurrent = m_iStepMax;

			DoCompleted(m_cmdItem);
		}

		/// <summary>
		/// Called when the command is done.
		/// </summary>
		protected virtual void DoCompleted(CmdQueueItem cmdItem)
		{
			m_nlog.Info("{0} completed (item {1})", this, m_lngCmdQueueItemID);
		}

		/// <summary>
		/// Status of a pending item when the queue checks it again: it stays pending by default.
		/// </summary>
		public virtual DeliveryStatus ChangeStatusForPending
		{
			get { return DeliveryStatus.Pending; }
		}

		/// <summary>
		/// Throws GateCmdException when the command has no FRCMD or no target device.
		/// </summary>
		protected virtual void AssertSelf()
		{
			if (FRCMD == null)
				throw new GateCmdException(string.Format("{0} has no FRCMD", this));

			if (m_iClientDeviceID == 0 && m_devTarget == null)
				throw new GateCmdException(string.Format("{0} has no target device", this));
		}

		#endregion

		#region Progress

		/// <summary>
		/// Sets the progress. 0 or null leaves the value as it is.
		/// </summary>
		public void UpdateProgress(int iStepCurrent, int iStepMax, string strStepDesc, string strCustomState)
		{
			if (iStepCurrent != 0)
				m_iStepCurrent = iStepCurrent;

			if (iStepMax != 0)
				m_iStepMax = iStepMax;

			if (strStepDesc != null)
				m_strStepDesc = strStepDesc;

			if (strCustomState != null)
				m_strCustomState = strCustomState;
		}

		/// <summary>
		/// Sets the progress and keeps the custom state.
		/// </summary>
		public void UpdateProgress(int iStepCurrent, int iStepMax, string strStepDesc)
		{
			UpdateProgress(iStepCurrent, iStepMax, strStepDesc, null);
		}

		/// <summary>
		/// Copies the progress to the queue item and raises FlushProgress so it is saved at once.
		/// </summary>
		protected void DoFlushProgress()
		{
			if (m_cmdItem != null)
			{
				m_cmdItem.UpdateProgress(m_iStepCurrent, m_iStepMax, m_strStepDesc, m_strCustomState);

				FlushProgressHandle handler = FlushProgress;
				if (handler != null)
					handler(this, m_cmdItem);
			}
		}

		public int StepCurrent
		{
			get { return m_iStepCurrent; }
		}

		public int StepMax
		{
			get { return m_iStepMax; }
		}

		public string StepDesc
		{
			get { return m_strStepDesc; }
		}

		public string CustomState
		{
			get { return m_strCustomState; }
		}

		#endregion

		#region Sending

		/// <summary>
		/// Sends a sentence to the device over OutgoingConnection.
		/// </summary>
		protected void SendToDevice(Sentence sentence)
		{
			SendToDevice(sentence.ToByteArray());
		}

		/// <summary>
		/// Sends raw data to the device over OutgoingConnection.
		/// </summary>
		protected void SendToDevice(byte[] arrData)
		{
			OutgoingConnection.ProtocolToDevice(arrData);
		}

		/// <summary>
		/// Sends raw data to the device over the given transport. When the device has no connection
		/// on it, bTransportConfirmed makes this throw GateCmdException ("Could not find transport ...",
		/// the message by which the callers wait for the device to connect); otherwise
		/// OutgoingConnection is used.
		/// </summary>
		protected void SendToDevice(byte[] arrData, string strTransport, bool bTransportConfirmed)
		{
			NmeaConnection conn = null;

			if (!string.IsNullOrEmpty(strTransport))
			{
				if (m_connOutgoing != null && string.Compare(m_connOutgoing.Transport, strTransport, StringComparison.InvariantCultureIgnoreCase) == 0 && !m_connOutgoing.IsDisposed())
					conn = m_connOutgoing;
				else
					conn = m_FindConnection(strTransport);
			}

			if (conn == null)
			{
				if (bTransportConfirmed)
					throw new GateCmdException(string.Format("Could not find transport {2} to device {1} ({0})", this, OutgoingDevice, strTransport));

				conn = OutgoingConnection;
			}
			else if (m_connOutgoing == null)
			{
				m_connOutgoing = conn;
			}

			conn.ProtocolToDevice(arrData);
		}

		/// <summary>
		/// The connection towards the target device. Found on first use: the route's transport, the
		/// device's outgoing transport, then each transport of the device's protocol. Throws
		/// GateCmdException when the device cannot be reached.
		/// </summary>
		public NmeaConnection OutgoingConnection
		{
			get
			{
				if (m_connOutgoing == null || m_connOutgoing.IsDisposed())
				{
					m_connOutgoing = null;
					Device dev = OutgoingDevice;

					// The route's transport (a route made without one says "sms"), the device's outgoing transport, then
					// each transport of the device's protocol. One that cannot reach this device (an SMS listener and a
					// device without a phone number) is passed over for the next.
					List<string> listTransports = new List<string>();
					if (m_route != null && !string.IsNullOrEmpty(m_route.Transport))
						listTransports.Add(m_route.Transport);
					if (!string.IsNullOrEmpty(dev.OutgoingTransport))
						listTransports.Add(dev.OutgoingTransport);
					string[] arrTransports = Protocol.SupportedTransports(dev.ProtocolID);
					if (arrTransports != null)
						listTransports.AddRange(arrTransports);

					foreach (string strTransport in listTransports)
					{
						try
						{
							m_connOutgoing = m_FindConnection(strTransport);
						}
						catch (Exception ex)
						{
							m_nlog.Info("{0}: no {1} connection to {2}: {3}", this, strTransport, dev, ex.Message);
						}
						if (m_connOutgoing != null)
							break;
					}

					if (m_connOutgoing == null)
						throw new GateCmdException(string.Format("{0}: no connection to device {1}", this, dev));
				}

				return m_connOutgoing;
			}
		}

		private NmeaConnection m_FindConnection(string strTransport)
		{
			User userSender = null;
			Session session;
			if (Session.TryGetCurrentSession(out session))
				userSender = session.User;

			NmeaConnection conn = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetOutgoingConnection(OutgoingDevice, strTransport, userSender);
			// An e-mail connection takes only the address it was made for, and the listener finds a device without IMEI (the
			// external user's, one for each address) by its owner's: one made for another address is closed, as the cleanup
			// closes it later, and the listener makes one for this device.
			if (conn is EmailConnection && conn.ClientAddress != OutgoingDevice.Email)
			{
				conn.Dispose();
				conn = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetOutgoingConnection(OutgoingDevice, strTransport, userSender);
			}
			return conn;
		}

		#endregion

		#region Properties

		public override bool Outgoing
		{
			get { return true; }
		}

		/// <summary>
		/// True when the device answers the command; it then stays pending until PendingCommit
		/// returns true.
		/// </summary>
		public virtual bool RequiresAck
		{
			get { return false; }
		}

		/// <summary>
		/// The target device, loaded by ClientDeviceID when it was not given.
		/// </summary>
		public Device OutgoingDevice
		{
			get
			{
				if (m_devTarget == null)
				{
					if (m_iClientDeviceID == 0)
						throw new GateCmdException(string.Format("{0} has no target device", this));

					Device dev = new Device();
					dev.LoadByID(m_iClientDeviceID);
					m_devTarget = dev;
				}
				return m_devTarget;
			}
		}

		/// <summary>
		/// ID of the cmd_queue_item the command runs as (0 before it is queued).
		/// </summary>
		public long CmdQueueItemID
		{
			get { return m_lngCmdQueueItemID; }
			set { m_lngCmdQueueItemID = value; }
		}

		/// <summary>
		/// The queue item as a bag (retry count, status...); null when the command is not queued.
		/// </summary>
		public CmdQueueItemBag CmdQueueItemBag
		{
			get { return m_cmdItem != null ? m_cmdItem.ToBag() as CmdQueueItemBag : null; }
		}

		/// <summary>
		/// The target device.
		/// </summary>
		public int ClientDeviceID
		{
			get { return m_iClientDeviceID; }
		}

		/// <summary>
		/// The owner of the target device.
		/// </summary>
		public int ClientUserID
		{
			get { return m_iClientUserID; }
		}

		/// <summary>
		/// The $ROUTE the command came with, null when it has none.
		/// </summary>
		public ROUTE ROUTE
		{
			get { return m_route; }
		}

		#endregion

		public override void Dispose()
		{
			m_connOutgoing = null;
			base.Dispose();
		}
	}
}
