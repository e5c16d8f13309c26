/*
 * Builds $FRCMD sentences that ask WelmeRel devices to take GPRS settings, report one position, or
 * start or stop tracking, and sends plain-text SMS to a device's MSISDN. Each Execute writes the
 * device IMEI and then the command name from field 1 upward, logs the sentence and sends it.
 * PendingCommit reads the reply: an FRRET for the same command updates the device record or routes
 * the position, then defers to the base commit; an FRERR throws GateCmdException; any other
 * sentence returns false. The second namespace stores command argument sentences in order, reads
 * and prunes the command queue, and builds row-limit clauses for MSSQL and MySQL.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using NLog;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Text;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;

#endregion

namespace WelmeRel.Online.Command.Outgoing
{
	[Loadable(Installable = true, Description = "WelmeRel implementation of _GprsSettings. Sends GPRS settings to devices.")]
	public class WelmeRelGprsSettingsCmdExe : GprsSettingsCmdExe
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public WelmeRelGprsSettingsCmdExe() 
			: base() 
		{
		}

		public override string Namespace { 
			get { return "WelmeRel"; } 
		}

		protected override void Execute()
		{
			SentenceBuilder frcmd = new SentenceBuilder();
			// Fields are numbered from 1 and each iField++ takes the next slot, so adding or
			// removing a line shifts every later position the device reads.
			int iField = 1;
			frcmd.SetCommand("$FRCMD");
			frcmd.SetField(iField++, DeviceImei);
			frcmd.SetField(iField++, "_GprsSettings");
			// This empty field keeps the APN at position 4; dropping it would move every setting
			// one place left.
			frcmd.SetField(iField++, "");
			frcmd.SetField(iField++, GprsApn);
			frcmd.SetField(iField++, GprsUsername);
			frcmd.SetField(iField++, GprsPassword);
			frcmd.SetField(iField++, ProtocolHostname);
			// Only the port registered for the "tcp" protocol is sent, together with
			// ProtocolHostname.
			frcmd.SetField(iField++, GetProtocolPort("tcp"));

			m_nlog.Info("To device: {0}", frcmd);
			SendToDevice(frcmd.ToSentence());
		}

		/// <summary>
		/// Returns true only when an FRRET for _GprsSettings arrives and the base commit agrees;
		/// any other sentence that is not an FRERR leaves the result false.
		/// </summary>
		public override bool PendingCommit(object oDeviceData, string strCustomState)
		{
			Sentence sentenceFromDevice = oDeviceData as Sentence;
			bool bCommit = false;

			m_nlog.Info("{0}", sentenceFromDevice);

			if (FRRET.IsFRRET(sentenceFromDevice))
			{
				// Got an OK, try to determine the model from the response

				// $FRRET,<imei>,_GprsSettings,OK,0,DeviceDefinition,DeviceName,OutputTransport

				FRRET frret = new FRRET(sentenceFromDevice);

				// A reply to a different command is treated as an error rather than ignored.
				if (frret.Command != "_GprsSettings")
					throw new GateCmdException("Unknown response from device " + frret.Command);
			
				// Only parameter type 0 is accepted, since the parameters below are read directly
				// from the sentence.
				if (frret.ParameterType != 0)
					throw new GateCmdException("Parameter type invalid, must be Inline");

				// Parameter indexes follow the response layout in the comment above: 0 model, 1
				// name, 2 mapper, 3 transport.
				string deviceModel = frret.GetParameter(0);
				string deviceName = frret.GetParameter(1);
				string deviceMsgMapper = frret.GetParameter(2);
				string transport = frret.GetParameter(3);
				
				DeviceDefinitionReader reader = new DeviceDefinitionReader();
				// Looks up the reported model only among definitions in the "WelmeRelDevice"
				// namespace; the null check below covers the case where nothing matches.
				DeviceDefinition definition = reader.LoadByNameAndNamespace(deviceModel, "WelmeRelDevice");
				Device device = OutgoingConnection.Device;

				// If no "WelmeRelDevice" definition matches the reported model, the stored
				// definition and mapper are left as they are, but the name and transport are still
				// updated.
				if (definition != null)
				{
					// Use the device model of the device.
					// Else if we send data to freed device then the device might have been connected with a phone or some other device type
					// We do only send data to the hardware devices
					if (device.DeviceDefinitionID != definition.ID)
					{
						m_nlog.Info("Device definition and message mapper updated for device {0} -> {1}", device, definition);
						// The definition ID and the mapper ID from that definition's template
						// change together, and only when the definition differs. A device already
						// on the right definition keeps whatever mapper it has.
						device.DeviceDefinitionID = definition.ID;
						device.DeviceMessageMapperID = definition.DeviceMessageMapperTemplateID;
					}
					else
					{
						m_nlog.Info("Device definition and message mapper unchanged for device {0}", device);
					}
				}

				// Get name of device
				if (!string.IsNullOrEmpty(deviceName))
				{
					m_nlog.Info("Device name set to: {0}", deviceName);
					device.DeviceName = deviceName;
				}

				// Unlike the name, the transport is written on every reply, so the reported value
				// always replaces the stored one. The poll and tracking commands later choose
				// their send path based on whether OutgoingTransport is null.
				device.OutgoingTransport = transport;
				// The device row is saved before the base commit runs, so these changes remain
				// even if the commit then fails.
				device.Update();

				bCommit = base.PendingCommit(oDeviceData, strCustomState);
			}
			else if (FRERR.IsFRERR(sentenceFromDevice))
			{
				FRERR frret = new FRERR(sentenceFromDevice);
				// The device's error text becomes the exception message.
				throw new GateCmdException(frret.Message);
			}

			return bCommit;
		}

		public override bool RequiresAck
		{
			get { return true; }
		}
	}

	[Loadable(Installable = true, Description = "WelmeRel implementation of _PollPosition. Requests one position update from device.")]
	public class WelmeRelPollPositionCmdExe : PollPositionCmdExe
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public WelmeRelPollPositionCmdExe() 
			: base() 
		{
		}

		public override string Namespace { 
			get { return "WelmeRel"; } 
		}

		protected override void Execute()
		{
			SentenceBuilder frcmd = new SentenceBuilder();
			int nextField = 1;
			frcmd.SetCommand("$FRCMD");
			frcmd.SetField(nextField++, OutgoingConnection.Device.IMEI);
			frcmd.SetField(nextField++, "_PollPosition");

			m_nlog.Info("To device: {0}", frcmd);

			// When a transport is stored, it is used with the flag set to true; otherwise the
			// command goes over "tcp" with the flag set to false.
			if (OutgoingDevice.OutgoingTransport != null)
				SendToDevice(frcmd.ToByteArray(), OutgoingDevice.OutgoingTransport, true);
			else
				SendToDevice(frcmd.ToByteArray(), "tcp", false);
		}

		public override bool PendingCommit(object oDeviceData, string strCustomState)
		{
			m_nlog.Info("{0}", oDeviceData);

			// A direct cast, so data that is not a Sentence throws InvalidCastException here
			// instead of falling through to return false.
			Sentence sentenceFromDevice = (Sentence)oDeviceData;
			bool bCommit = false;

			if (FRRET.IsFRRET(sentenceFromDevice))
			{
				// Pos update

				FRRET frret = new FRRET(sentenceFromDevice);

				if (frret.Command != "_PollPosition")
					throw new GateCmdException("Unknown response from device " + frret.Command);

				// The FRRET carrying the polled position is turned into a gate message and routed
				// before the command commits. This assumes the connection's protocol is a
				// WelmeRelProtocol.
				GateMessageWriter writer = ((WelmeRelProtocol)OutgoingConnection.Protocol).ReuseWriter(frret, "WelmeRelDevice");

				// The position is routed before the base commit, so a failure while routing leaves
				// the command uncommitted.
				OutgoingConnection.RouteGateMessage(writer);

				bCommit = base.PendingCommit(oDeviceData, strCustomState);
			}
			else if (FRERR.IsFRERR(sentenceFromDevice))
			{
				FRERR frret = new FRERR(sentenceFromDevice);
				throw new GateCmdException(frret.Message);
			}

			return bCommit;
		}

		public override bool RequiresAck
		{
			get { return true; }
		}
	}

	/// <summary>
	/// Has no Execute; all of its work happens in Commit, and Begin, DoProcessSentence and Rollback
	/// do nothing.
	/// </summary>
	[Loadable(Installable = true, Description = "Sends a plain text message to device. E.g. a human readable SMS to a mobile phone")]
	public class WelmeRelSmsPlainTextCmdExe : OutgoingCmd
	{
		#region Construction

		public WelmeRelSmsPlainTextCmdExe() : base() {}

		#endregion

		public override void Begin() {}

		protected override void DoProcessSentence(Privitix.Nmea.Sentence sentence) {}

		public override void Commit()
		{
			// The text is the first FRCMD parameter. When it is null, no SMS is sent, but the base
			// commit still runs.
			string message = FRCMD.GetParameter(0);

			if (message != null)
			{
				OutgoingConnection.ProtocolToDevice(new Privitix.Message.Sms.SmsMessage(message, OutgoingDevice.MSISDN));
			}

			base.Commit();
		}
		public override void Rollback() {}

		#region Properties

		public override string Name
		{
			get { return "_PlainText"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		public override bool RequiresAck
		{
			get { return false; }
		}

		#endregion
	}

	[Loadable(Installable = true, Description = "WelmeRel implementation of _StartTracking. Requests device to start tracking.")]
	public class WelmeRelStartTrackingCmdExe : StartTrackingCmdExe
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public WelmeRelStartTrackingCmdExe() 
			: base() 
		{
		}

		public override string Namespace { 
			get { return "WelmeRel"; } 
		}

		protected override void Execute()
		{
			SentenceBuilder frcmd = new SentenceBuilder();
			int iField = 1;
			frcmd.SetCommand("$FRCMD");
			frcmd.SetField(iField++, OutgoingConnection.Device.IMEI);
			frcmd.SetField(iField++, "_StartTracking");
			frcmd.SetField(iField++, "");

			// Optional settings are appended as key=value fields only when they are non-zero or
			// true, so a zero filter is never sent.
			if (TimeFilter != 0)
				frcmd.SetField(iField++, "TimeFilter=" + TimeFilter);

			if (SmsTimeFilter != 0)
				frcmd.SetField(iField++, "SmsTimeFilter=" + SmsTimeFilter);

			if (Motion)
				frcmd.SetField(iField++, "Motion=" + SentenceBuilder.BuildNmeaBool(Motion));
			
			m_nlog.Info("To device: {0}", frcmd);
			
			// Same transport choice as in the poll command: the stored transport if set, otherwise
			// "tcp".
			if (OutgoingDevice.OutgoingTransport != null)
				SendToDevice(frcmd.ToByteArray(), OutgoingDevice.OutgoingTransport, true);
			else
				SendToDevice(frcmd.ToByteArray(), "tcp", false);
		}

		public override bool RequiresAck
		{
			get { return true; }
		}
	}

	[Loadable(Installable = true, Description = "WelmeRel implementation of _StopTracking. Requests device to stop tracking.")]
	public class WelmeRelStopTrackingCmdExe : StopTrackingCmdExe
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public WelmeRelStopTrackingCmdExe() 
			: base() 
		{
		}

		public override string Namespace { 
			get { return "WelmeRel"; } 
		}

		protected override void Execute()
		{
			SentenceBuilder frcmd = new SentenceBuilder();
			int nextField = 1;
			frcmd.SetCommand("$FRCMD");
			frcmd.SetField(nextField++, OutgoingConnection.Device.IMEI);
			frcmd.SetField(nextField++, "_StopTracking");
			m_nlog.Info("To device: {0}", frcmd);

			if (OutgoingDevice.OutgoingTransport != null)
				SendToDevice(frcmd.ToByteArray(), OutgoingDevice.OutgoingTransport, true);
			else
				SendToDevice(frcmd.ToByteArray(), "tcp", false);
		}

		public override bool RequiresAck
		{
			get { return true; }
		}
	}

	public abstract class PollPositionCmdExe : ConfigCmd
	{
		#region Construction
		protected PollPositionCmdExe() : base() {}
		#endregion

		#region Properties

		public string Transport
		{
			// Returns null when the template has no "Transport" parameter; Transport2 behaves the
			// same way.
			get { TemplateVariable tv = GetParameter("Transport"); return (tv != null ? tv.Value : null); }
		}

		public string Transport2
		{
			get { TemplateVariable tv = GetParameter("Transport2"); return (tv != null ? tv.Value : null); }
		}

		public override string Name
		{
			get { return "_PollPosition"; }
		}

		#endregion
	}

	[Obsolete("Do not use")]
	public abstract class SetDeviceTrackRecorderCmdExe : ConfigCmd
	{
		#region Construction

		protected SetDeviceTrackRecorderCmdExe()
			: base()
		{
		}

		#endregion

		#region Properties

		private Dictionary<string, string> m_dicNewSettings = new Dictionary<string, string>();

		public Dictionary<string, string> NewSettings
		{
			get { return m_dicNewSettings; }
		}

		public override string Name
		{
			get { return "_SetDeviceTrackRecorder"; }
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Collects each FRVAL as a name/value pair; a later FRVAL with the same name replaces the
		/// earlier value.
		/// </summary>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL fRVAL = new FRVAL(sentence);
				m_dicNewSettings[fRVAL.Name] = fRVAL.Value;
			}
		}

		public override void Install(LoadableType typeInfo)
		{
			base.Install(typeInfo);

			GateCmdDAOSQL gateCmdDAO = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetGateCmdDAO();

			// If no stored command has this namespace and name, NotFoundException is swallowed and
			// Update runs on the DAO in whatever state it is in.
			try
			{
				gateCmdDAO.LoadByName(Namespace, Name);
			}
			catch (NotFoundException)
			{}

			gateCmdDAO.Special = true;
			gateCmdDAO.Update();
		}
		#endregion
	}

	public abstract class StartTrackingCmdExe : ConfigCmd
	{
		#region Construction

		protected StartTrackingCmdExe()
			: base()
		{
		}

		#endregion

		#region Properties

		public string Transport
		{
			get { TemplateVariable tv = GetParameter("Transport"); return (tv != null ? tv.Value : null); }
		}

		public string Transport2
		{
			get { TemplateVariable tv = GetParameter("Transport2"); return (tv != null ? tv.Value : null); }
		}

		public int TimeFilter
		{
			// double.Parse throws ArgumentNullException when the parameter is missing, so these
			// filter getters need the parameter to exist. The cast truncates toward zero, for
			// example "12.7" becomes 12. The other three filters behave the same way.
			get { TemplateVariable tv = GetParameter("TimeFilter"); return (int)double.Parse(tv != null ? tv.Value : null, NumberStyles.Float, NumberFormatInfo.InvariantInfo); }
		}

		public int SmsTimeFilter
		{
			get { TemplateVariable tv = GetParameter("SmsTimeFilter"); return (int)double.Parse(tv != null ? tv.Value : null, NumberStyles.Float, NumberFormatInfo.InvariantInfo); }
		}

		public int DistanceFilter
		{
			get { TemplateVariable tv = GetParameter("DistanceFilter"); return (int)double.Parse(tv != null ? tv.Value : null, NumberStyles.Float, NumberFormatInfo.InvariantInfo); }
		}

		public int DirectionFilter
		{
			get { TemplateVariable tv = GetParameter("DirectionFilter"); return (int)double.Parse(tv != null ? tv.Value : null, NumberStyles.Float, NumberFormatInfo.InvariantInfo); }
		}

		public bool Motion
		{
			// True only for the exact string "1"; "true", "01" or a missing parameter all give
			// false.
			get { TemplateVariable tv = GetParameter("Motion"); return (tv != null ? tv.Value : null) == "1"; }
		}

		public override string Name
		{
			get { return "_StartTracking"; }
		}
		
		#endregion
	}
	

	public abstract class StopTrackingCmdExe : ConfigCmd
	{
		#region Construction

		protected StopTrackingCmdExe()
			: base()
		{
		}

		#endregion

		#region Properties

		public override string Name
		{
			get { return "_StopTracking"; }
		}
		
		#endregion
	}
}

namespace WelmeRel.Online.Command.DAO
{
	public class CmdArgDAOSQL : DAOList
	{
		/// <summary>
		/// Zero means no command has been started, and AddSentence rejects that state.
		/// </summary>
		private long m_longCmdQueueItemID = 0;
		private int m_iSentenceIndex = 0;
		/// <summary>
		/// Temporary row IDs count down from -1 and are not reset by StartNewCommand, so every new
		/// row in this instance gets its own negative ID.
		/// </summary>
		private long m_longTmpID = -1;
		/// <summary>
		/// Created on first use and reused; it is reset before each parse so that no text from the
		/// previous sentence is carried over.
		/// </summary>
		private Parser m_parser = null;

		/// <summary>
		/// Default constructor
		/// </summary>
		public CmdArgDAOSQL() : base("cmd_arg")
		{
		}

		public void LoadByCmdQueueItemID(long longID)
		{
			// Ordering by sentence_index makes row i match the index AddSentence assigned, so
			// GetSentence(i) returns the i-th argument.
			string strSQL = "SELECT * FROM cmd_arg WHERE cmd_queue_item_id = " + longID + " ORDER BY sentence_index";
			Fill(strSQL);
		}

		/// <summary>
		/// Returns null for an index outside the loaded rows. Checksums are optional because the
		/// stored text is parsed again as it was saved.
		/// </summary>
		public Sentence GetSentence(int iIndex)
		{
			Sentence sentence = null;

			if (m_parser == null)
			{
				m_parser = new Parser();
				m_parser.ChecksumMandatory = false;
			}

			if (iIndex >= 0 && iIndex < BaseTable.Rows.Count)
			{
				string sSentence = GetString("sentence", BaseTable.Rows[iIndex]);

				m_parser.Reset();
				m_parser.Write(sSentence);
				sentence = m_parser.NextSentence();
			}

			return sentence;
		}

		#region IDAO Members

		protected override Type GetItemType()
		{
			throw new Exception("CmdArgDAOSQL.GetItemType() The method or operation is not implemented.");
		}

		#endregion

		/// <summary>
		/// Must be called before AddSentence. It clears the rows held in memory and restarts
		/// sentence_index at 0, for example StartNewCommand(42) followed by two adds gives indexes
		/// 0 and 1 under item 42.
		/// </summary>
		public void StartNewCommand(long longCmdQueueItemID)
		{
			m_longCmdQueueItemID = longCmdQueueItemID;
			m_iSentenceIndex = 0;
			BaseTable.Rows.Clear();
		}

		/// <summary>
		/// A null typed sentence is skipped instead of being converted.
		/// </summary>
		public void AddSentence(NmeaBase typedSentence)
		{
			if (typedSentence != null)
				AddSentence(typedSentence.ToSentence());
		}

		public void AddSentence(Sentence sentence)
		{
			if (m_longCmdQueueItemID == 0)
			{
				// This guard relies on 0 never being a real queue item ID.
				throw new InvalidOperationException("You must call StartNewCommand() first");
			}

			if (sentence != null)
			{
				DataRow row = BaseTable.NewRow();
				SetLong(row, "cmd_arg_id", m_longTmpID--);
				SetLong(row, "cmd_queue_item_id", m_longCmdQueueItemID);
				SetString(row, "sentence", sentence.ToString());
				SetInteger(row, "sentence_index", m_iSentenceIndex++);

				BaseTable.Rows.Add(row);
			}
		}
	}

	public class CmdQueueCleanupDAOMSSQL : CmdQueueCleanupDAO
	{
		#region ICleanupCmdQueueDAO Members

		public override int RemoveCommandsByPeriod(DateTime dtPeriod, int iCount)
		{
			// Deletes at most iCount items queued before dtPeriod, never those with guaranteed =
			// 1, and returns the number of rows removed. The MySQL version below uses LIMIT for
			// the same cap.
			return ExecuteNonQuery("DELETE TOP(" + iCount + ") FROM cmd_queue_item WHERE timestamp_queued < " + BuildDateTimeString(dtPeriod) + " AND guaranteed <> 1 ");
		}

		#endregion
	}

	public class CmdQueueCleanupDAOMySQL : CmdQueueCleanupDAO
	{
		#region ICleanupCmdQueueDAO Members

		public override int RemoveCommandsByPeriod(DateTime dtPeriod, int iCount)
		{
			return ExecuteNonQuery("DELETE FROM cmd_queue_item WHERE timestamp_queued < " + BuildDateTimeString(dtPeriod) + " AND guaranteed <> 1 LIMIT " + iCount);
		}
		#endregion
	}

	#region CmdQueueCleanupDAO

	/// <summary>
	/// The null passed to the base means no table is bound; subclasses work only through
	/// ExecuteNonQuery.
	/// </summary>
	public abstract class CmdQueueCleanupDAO : DAOBase
	{
		public CmdQueueCleanupDAO() : base((string)null)
		{
		}

		#region ICleanupCmdQueueDAO Members

		public abstract int RemoveCommandsByPeriod(DateTime dtPeriod, int iCount);

		#endregion
	}
	#endregion

	public class CmdQueueDAOSQL : Privitix.Message.DAO.QueueDAOSQL
	{
		public CmdQueueDAOSQL() : base(true)
		{
		}

		public override bool IsDuplicate(QueueItem item)
		{
			throw new NotImplementedException("CmdQueueDAOSQL.IsDuplicate() The method or operation is not implemented.");
		}


		/// <summary>
		/// Throws NotFoundException when the device has no cmd_queue row, so callers must catch it
		/// instead of checking for an empty result.
		/// </summary>
		public virtual void LoadByDeviceID(int iDeviceID)
		{
			string strSQL = "SELECT * FROM cmd_queue WHERE device_id = " + iDeviceID;
			Fill(strSQL);
			if (IsBaseEmpty)
				throw new NotFoundException("CmdQueue not found in database");
		}

		/// <summary>
        /// Gets and sets the identity of the device.
        /// </summary>
        public int DeviceID
        {
            get { return GetInteger("cmd_queue", "device_id"); }
            set { SetInteger("cmd_queue", "device_id", value); }
        }

		/// <summary>
		/// Reads and writes latest_item_id on the loaded cmd_queue row.
		/// </summary>
		public long LatestItemID
		{
			get { return GetLong("cmd_queue", "latest_item_id"); }
			set { SetLong("cmd_queue", "latest_item_id", value); }
		}

		protected override string QueueTableName
		{
			get { return "cmd_queue"; }
		}

		protected override string QueueItemTableName
		{
			get { return "cmd_queue_item"; }
		}
	}

	public class CmdQueueItemDAOMSSQL : CmdQueueItemDAO
	{

		public CmdQueueItemDAOMSSQL() : base() {}

		/// <summary>
		/// Gives "TOP n" when the flag is true and an empty string otherwise. The MySQL variant
		/// does the reverse with "LIMIT 0,n", so a caller that asks with both flag values gets
		/// exactly one clause per dialect.
		/// </summary>
		override protected string TopLimit(int iCount, bool bMSSQLstyle)
		{
			if (bMSSQLstyle) {
				return "TOP " + iCount;
			}
            
			return "";
		}
	}

	public class CmdQueueItemDAOMySQL : CmdQueueItemDAO
	{
		public CmdQueueItemDAOMySQL() : base() {}

		override protected string TopLimit(int iCount, bool bMSSQLstyle)
		{
			if (bMSSQLstyle) {
				return "";
			}
            
			// Offset 0 with count n, for example iCount 5 gives "LIMIT 0,5", which is the first
			// five rows.
			return "LIMIT 0," + iCount;
		}
	}
}
