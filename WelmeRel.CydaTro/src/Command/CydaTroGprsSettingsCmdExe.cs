/*
 * Configures a CydaTro tracker to report to this server through a chain of commands and replies.
 * Execute checks the IMEI, loads the device password (an empty one becomes "0000"), chooses a
 * branch by the type of the device definition, sends the first command by SMS and sets the
 * progress state to "Step_1". PendingCommit is then called with each piece of device data and a
 * state string. The code compares that string with the state names it passed to UpdateProgress. A
 * device error reply aborts the command. Otherwise the handler for the device's family checks the
 * state and the reply, sends the next command and moves to the next state. It returns true only
 * once a position report finishes the chain. Owner settings stored under "CydaTro" (Transport,
 * SyncInterval, Format, GprsRoaming) decide the transport, the port and the interval values.
 */
using System;
using System.Text;

using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Directory;

using WelmeRel.Tracks;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;

namespace WelmeRel.CydaTro.Command
{
   /// <summary>
   /// Inherited members supply what is written into the commands: GprsApn, GprsUsername,
   /// GprsPassword, ProtocolIPAddress, SmsProxyPhoneNumber and GetProtocolPort. Inherited
   /// SendToDevice and UpdateProgress send the bytes and record the state.
   /// </summary>
   [Loadable(Installable = true, Description = "CydaTro implementation of _GprsSettings. Asks device to send one position update.")]
   public class CydaTroGprsSettingsCmdExe : GprsSettingsCmdExe
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Set by Execute only; PendingCommit reads the definition into a local instead of using this
      /// field.
      /// </summary>
      private IntelliTracDeviceDefinition m_devDef = null;
      /// <summary>
      /// Loaded again at the start of PendingCommit as well as in Execute, so every step's command
      /// carries the current password, with "0000" when none is stored.
      /// </summary>
      private String m_strDevicePassword = null;

      /// <summary>
      /// Highest step number for each family, used as the total in UpdateProgress. It must equal
      /// the number of the "Completed" step in the matching PendingCommit method, for example X8
      /// runs from 1 to 6.
      /// </summary>
      private const Int32 STEPS_MAX_X1 = 4;
      private const Int32 STEPS_MAX_X8 = 6;
      private const Int32 STEPS_MAX_A = 4;

      /// <summary>
      /// The IMEI is checked here because the later X1 and X8 steps build the unit ID from it.
      /// </summary>
      protected override void Execute()
      {
         String imei = OutgoingDevice.IMEI;
         if (String.IsNullOrEmpty(imei) == true)
            throw new GateCmdException("IMEI not set for CydaTro device.");

         m_devDef = OutgoingDevice.DeviceDefinition as IntelliTracDeviceDefinition;

         m_strDevicePassword = OutgoingDevice.DevicePassword;
         if ((String.IsNullOrEmpty(m_strDevicePassword) == true))
            m_strDevicePassword = "0000";

         // The type tests run in this order, so a definition matching more than one takes the
         // first branch. A definition of any other type, or a null from a failed cast, reaches the
         // throw.
         if (m_devDef is X8DeviceDefinition)
            this.m_ExecuteX8();
         else if (m_devDef is X1FamilyDeviceDefinition)
            this.m_ExecuteX1();
         else if (m_devDef is AFamilyDeviceDefinition)
            this.m_ExecuteA();
         else
            throw new GateCmdException("Device type not set");
      }

      private void m_ExecuteX1()
      {
         // $ST+COMM

         CydaTroBuilder builder = new CydaTroBuilder();
         builder.SetCommand("$ST+COMM");
         builder.SetField(1, m_strDevicePassword);
         UserSettings settings = new UserSettings();
         // When no Transport is stored, the default "tcp" is used, which selects the GPRS branch
         // below.
         settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "Transport");
         String greTransport = (String)settings.GetValue("Transport", null, typeof(String), "tcp");
         // The SMS proxy number goes into field 3 for both transports.
         builder.SetField(3, SmsProxyPhoneNumber.ToString());

         // The comparison ignores case. With "sms", fields 5 to 11 stay unset, so no APN, server
         // address or interval is sent.
         if (String.Compare(greTransport, "sms", StringComparison.InvariantCultureIgnoreCase) == 0)
         {
            builder.SetField(2, 2); // SMS
         }
         else
         {
            builder.SetField(2, 3); // GPRS

            builder.SetField(5, GprsApn);
            builder.SetField(6, GprsUsername);
            builder.SetField(7, GprsPassword);
            // Field 8 is 1 only for "tcp"; any other transport, for example "udp", gives 0.
            builder.SetField(8, (String.Compare(greTransport, "tcp", StringComparison.InvariantCultureIgnoreCase) == 0) ? 1 : 0);
            builder.SetField(9, ProtocolIPAddress.ToString());
            builder.SetField(10, GetProtocolPort(greTransport));
            // The same settings object is loaded again for another key; a missing SyncInterval
            // gives 0.
            settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "SyncInterval");
            Int32 greSyncInterval = (Int32)settings.GetValue("SyncInterval", null, typeof(Int32), 0);
            builder.SetField(11, greSyncInterval);
         }

         builder.SetLength(13);
         m_nlog.Info("To device: {0}", builder);
         // Setup commands go by SMS with the ack flag true. "Step_1" then waits for an OK reply
         // whose command is COMM.
         SendToDevice(builder.ToByteArray(), "sms", true);

         UpdateProgress(1, STEPS_MAX_X1, "Sends server settings. Waiting for reply...", "Step_1");
      }

      private void m_ExecuteX8()
      {
         // $ST+SBAS

         CydaTroBuilder builder = new CydaTroBuilder();
         // The values 2 and 0 in fields 2 and 3 are fixed; the only per-device values are the
         // password and the SMS proxy number in field 5.
         builder.SetCommand("$ST+SBAS");
         builder.SetField(1, m_strDevicePassword);
         builder.SetField(2, 2);
         builder.SetField(3, 0);
         builder.SetField(5, SmsProxyPhoneNumber.ToString());
         builder.SetLength(13);
         m_nlog.Info("To device: {0}", builder);
         SendToDevice(builder.ToByteArray(), "sms", true);

         UpdateProgress(1, STEPS_MAX_X8, "Sends server settings. Waiting for reply...", "Step_1");
      }

      /// <summary>
      /// Builds six AT commands one after another with a single builder and collects their texts in
      /// a MessageBuilder. It sends each text that NextLargeMessage returns by SMS, then moves the
      /// progress state to "Step_1".
      /// </summary>
      private void m_ExecuteA()
      {
         CydaTroBuilder builder = new CydaTroBuilder();
         UserSettings settings = new UserSettings();
         MessageBuilder msgBuilder = new MessageBuilder(160);

         // AT$SMSDST

         builder.SetCommand("AT$SMSDST");
         builder.SetField(1, SmsProxyPhoneNumber.ToString());
         msgBuilder.AddSmallMessage(builder.ToString());
         // The builder is reset after each command so the next one starts without the previous
         // command's fields.
         builder.Reset();

         // AT$APN

         builder.SetCommand("AT$APN");
         builder.SetField(1, GprsApn);
         builder.SetField(2, GprsUsername);
         builder.SetField(3, GprsPassword);
         msgBuilder.AddSmallMessage(builder.ToString());
         builder.Reset();

         // AT$HOSTS

         builder.SetCommand("AT$HOSTS");
         builder.SetField(1, 1);
         builder.SetField(2, 0);
         builder.SetField(3, ProtocolIPAddress.ToString());
         // The port is always looked up for "tcp" here, whatever Transport is stored. The
         // transport choice only reaches the device through AT$IPTYPE.
         builder.SetField(4, GetProtocolPort("tcp"));
         msgBuilder.AddSmallMessage(builder.ToString());
         builder.Reset();

         // AT$IPTYPE

         builder.SetCommand("AT$IPTYPE");
         settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "Transport");
         String araTransport = (String)settings.GetValue("Transport", null, typeof(String), "tcp");
         // A Transport of "tcp" in any case gives 1, anything else gives 0, and the default is
         // "tcp" when nothing is stored.
         builder.SetField(2, String.Compare(araTransport, "tcp", StringComparison.InvariantCultureIgnoreCase) == 0 ? 1 : 0);
         // Field 1 selects the server; the transport setting goes in field 2.
         builder.SetField(1, 1); // 1 = main server
         msgBuilder.AddSmallMessage(builder.ToString());
         builder.Reset();

         // AT$FORMAT

         settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "Format");
         // When no Format is stored, 1 is sent.
         Int32 araFormat = (Int32)settings.GetValue("Format", null, typeof(Int32), 1);
         builder.SetCommand("AT$FORMAT");
         builder.SetField(1, araFormat);
         msgBuilder.AddSmallMessage(builder.ToString());
         builder.Reset();

         // AT$HB

         settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "SyncInterval");
         Int32 araSyncInterval = (Int32)settings.GetValue("SyncInterval", null, typeof(Int32), 0);
         builder.SetCommand("AT$HB");
         builder.SetField(1, araSyncInterval); // Heartbeat interval within GPRS session, in seconds, 0=disabled
         msgBuilder.AddSmallMessage(builder.ToString());
         builder.Reset();

         String msg = null;
         // The loop ends when NextLargeMessage returns null. Each returned text is sent as ASCII
         // bytes, by SMS, with the ack flag.
         while ((msg = msgBuilder.NextLargeMessage()) != null)
         {
            Byte[] payload = Encoding.ASCII.GetBytes(msg);
            m_nlog.Info("To device: {0}", msg);
            SendToDevice(payload, "sms", true);
         }

         // Progress is set only after every message has gone out.
         UpdateProgress(1, STEPS_MAX_A, "Sends server settings. Waiting for reply...", "Step_1");
      }

      public override Boolean PendingCommit(Object oDeviceData, String strCustomState)
      {
         Boolean ret = false;

         // The definition is read again here, not taken from m_devDef.
         IntelliTracDeviceDefinition devDef = OutgoingDevice.DeviceDefinition as IntelliTracDeviceDefinition;

         m_strDevicePassword = OutgoingDevice.DevicePassword;
         if ((String.IsNullOrEmpty(m_strDevicePassword) == true))
            m_strDevicePassword = "0000";

         // The cast gives null when the data is not a CydaTroSentence, such as a heartbeat, sync
         // message or binary report. The A-family handler tests oDeviceData itself for those
         // types.
         CydaTroSentence sentence = oDeviceData as CydaTroSentence;
         // An error reply ends the whole command with the device's error code, whatever step is
         // pending.
         if (CydaTroER.IsER(sentence))
         {
            CydaTroER er = new CydaTroER(sentence);
            throw new GateCmdException(String.Format("Error from device {0}, code {1}", OutgoingDevice, er.ErrorCode));
         }

         // Same dispatch order as Execute, so a device keeps the family branch it started in.
         if (devDef is X8DeviceDefinition)
            ret = this.m_PendingCommitX8(oDeviceData, strCustomState);
         else if (devDef is X1FamilyDeviceDefinition)
            ret = this.m_PendingCommitX1(oDeviceData, strCustomState);
         else if (devDef is AFamilyDeviceDefinition)
            ret = this.m_PendingCommitA(oDeviceData, strCustomState);
         else
            throw new GateCmdException("Device type not set");

         return ret;
      }

      /// <summary>
      /// X1 chain: in Step_1 an OK to COMM sends $ST+UNPM. In Step_2 an OK to UNPM sends
      /// $ST+GETPOSITION. In Step_3 any RP report completes the chain. Any other pair of state and
      /// data leaves the state as it is and returns false.
      /// </summary>
      private Boolean m_PendingCommitX1(Object oDeviceData, String strCustomState)
      {
         CydaTroSentence sentence = oDeviceData as CydaTroSentence;
         CydaTroBuilder builder = null;

         IntelliTracDeviceDefinition devDef = OutgoingDevice.DeviceDefinition as IntelliTracDeviceDefinition;
         Boolean bFinished = false;

         if (strCustomState == "Step_1" && CydaTroOK.IsOK(sentence) && sentence.GetCommand() == "COMM")
         {
            // $ST+UNPM

            builder = new CydaTroBuilder();
            builder.SetCommand("$ST+UNPM");
            builder.SetField(1, m_strDevicePassword);
            String imei = OutgoingDevice.IMEI;
            // Only the last 9 characters of the IMEI are sent. A 15-digit IMEI keeps its final 9
            // digits; an IMEI of 9 characters or fewer is sent whole.
            if (imei.Length > 9)
               imei = imei.Substring(imei.Length - 9);
            builder.SetField(2, imei);
            UserSettings settings = new UserSettings();
            settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "GprsRoaming");
            // When no GprsRoaming setting is stored, roaming counts as enabled, and field 9 then
            // gets 0.
            Boolean enable = (settings.Count > 0) ? (Boolean)settings.GetValue("GprsRoaming", null, typeof(Boolean)) : true;
            builder.SetField(9, enable == true ? 0 : 1); // 0 = enable, 1 = disable GPRS roaming
            builder.SetLength(10);

            // Angular tracking
            if (devDef != null && devDef.SupportsAngularTracking == true)
            {
               GateUser user = OutgoingDevice.DeviceOwner;
               TrackRecorder rec = user.LifeTrackRecorder;
               if (rec.DirectionFilter != 0)
                  builder.SetField(11, (Int32)rec.DirectionFilter);
            }

            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "sms", true);

            UpdateProgress(2, STEPS_MAX_X1, "Updates device UnitID. Waiting for reply...", "Step_2");
         }
         else if (strCustomState == "Step_2" && CydaTroOK.IsOK(sentence) && sentence.GetCommand() == "UNPM")
         {
            // $ST+GETPOSITION

            builder = new CydaTroBuilder();
            builder.SetCommand("$ST+GETPOSITION");
            builder.SetField(1, m_strDevicePassword);
            m_nlog.Info("To device: {0}", builder);
            // The position request goes over tcp without the ack flag, unlike the SMS setup
            // commands before it.
            SendToDevice(builder.ToByteArray(), "tcp", false);

            UpdateProgress(3, STEPS_MAX_X1, "Requesting one position update from tracker...", "Step_3");
         }
         else if (strCustomState == "Step_3" && CydaTroRP.IsRP(sentence))
         {
            UpdateProgress(4, STEPS_MAX_X1, "Tracker setup completed!", "Completed");
            bFinished = true;
         }

         return bFinished;
      }

      /// <summary>
      /// X8 chain: SBAS OK, then UNID OK, then GPRS OK, then a sync message (the tracker's GPRS
      /// connection), then an RP report. Each match sends the next command or only advances the
      /// state.
      /// </summary>
      private Boolean m_PendingCommitX8(Object oDeviceData, String strCustomState)
      {
         CydaTroSentence sentence = oDeviceData as CydaTroSentence;
         CydaTroBuilder builder = null;
         Boolean bFinished = false;

         if (strCustomState == "Step_1" && CydaTroOK.IsOK(sentence) && sentence.GetCommand() == "SBAS")
         {
            // $ST+UNID

            builder = new CydaTroBuilder();
            builder.SetCommand("$ST+UNID");
            builder.SetField(1, m_strDevicePassword);
            String imei = OutgoingDevice.IMEI;
            // Takes the last 8 characters of the IMEI, pads on the left with '0' to 8 and puts
            // "10" in front. IMEI "123456789012345" gives "1089012345", and "1234" gives
            // "1000001234".
            if (imei.Length > 8)
               imei = imei.Substring(imei.Length - 8);
            imei = "10" + imei.PadLeft(8, '0');
            builder.SetField(2, imei);

            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "sms", true);

            UpdateProgress(2, STEPS_MAX_X8, "Updates device UnitID. Waiting for reply...", "Step_2");
         }
         else if (strCustomState == "Step_2" && CydaTroOK.IsOK(sentence) && sentence.GetCommand() == "UNID")
         {
            // $ST+GPRS

            builder = new CydaTroBuilder();
            builder.SetCommand("$ST+GPRS");
            builder.SetField(1, m_strDevicePassword);
            builder.SetField(2, 1); // static IP always set
            builder.SetField(3, "*99***1#");
            builder.SetField(4, GprsApn);
            builder.SetField(5, GprsUsername);
            builder.SetField(6, GprsPassword);

            UserSettings settings = new UserSettings();
            settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "Transport");
            // The stored Transport is used only when the settings lookup found entries; otherwise
            // "tcp" is used. It is lower-cased, so field 7 is 0 only for "udp" and 1 for anything
            // else.
            String strProtocol = (settings.Count > 0) ? (String)settings.GetValue("Transport", null, typeof(String)) : "tcp";
            strProtocol = strProtocol.ToLower();
            builder.SetField(7, strProtocol == "udp" ? 0 : 1);
            builder.SetField(8, ProtocolIPAddress.ToString());
            builder.SetField(9, GetProtocolPort(strProtocol));
            settings.LoadByKey("CydaTro", OutgoingDevice.DeviceOwnerID, "SyncInterval");
            // The stored interval is multiplied by 10. A SyncInterval of 30 sends 300, and no
            // stored value sends 0.
            Int32 nSyncInterval = (settings.Count > 0) ? (Int32)settings.GetValue("SyncInterval", null, typeof(Int32)) : 0;
            builder.SetField(10, nSyncInterval * 10); // One noise byte per 10 seconds resets the connction
            builder.SetField(11, "168.95.1.1"); // It is not documented, but seems required.

            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "sms", true);

            UpdateProgress(3, STEPS_MAX_X8, "Sending GPRS settings. Waiting for reply...", "Step_3");
         }
         else if (strCustomState == "Step_3" && CydaTroOK.IsOK(sentence) && sentence.GetCommand() == "GPRS")
         {
            m_nlog.Info("Waiting for SyncMessage...");
            UpdateProgress(4, STEPS_MAX_X8, "Waiting for tracker to connect over GPRS...", "Step_4");
         }
         else if (strCustomState == "Step_4" && oDeviceData is CydaTroSyncMessage)
         {
            // $ST+GETPOSITION

            builder = new CydaTroBuilder();
            builder = new CydaTroBuilder();
            builder.SetCommand("$ST+GETPOSITION");
            builder.SetField(1, m_strDevicePassword);
            m_nlog.Info("To device: {0}", builder);
            SendToDevice(builder.ToByteArray(), "tcp", false);

            UpdateProgress(5, STEPS_MAX_X8, "Requesting one position update from tracker...", "Step_5");
         }
         else if (strCustomState == "Step_5" && CydaTroRP.IsRP(sentence))
         {
            UpdateProgress(6, STEPS_MAX_X8, "Tracker setup completed!", "Completed");
            bFinished = true;
         }

         return bFinished;
      }

      /// <summary>
      /// The three checks are separate ifs, not an else chain. An OK in Step_1 moves to Step_2. A
      /// heartbeat or sync message in any state sends AT$GETPDS and moves to Step_3. An RP or
      /// binary report in Step_3 completes. For example, an OK followed by a heartbeat followed by
      /// a binary report runs through steps 2, 3 and 4.
      /// </summary>
      private Boolean m_PendingCommitA(Object oDeviceData, String strCustomState)
      {
         CydaTroBuilder builder = new CydaTroBuilder();
         CydaTroSentence sentence = oDeviceData as CydaTroSentence;
         Boolean bFinished = false;

         if (strCustomState == "Step_1" && CydaTroOK.IsOK(sentence))
         {
            UpdateProgress(2, STEPS_MAX_A, "Waiting for first GPRS connection from tracker...", "Step_2");
         }

         if (oDeviceData is CydaTroBinaryHeartbeat || oDeviceData is CydaTroSyncMessage)
         {
            builder.SetCommand("AT$GETPDS"); // Request one position
            builder.SetField(1, 1);
            m_nlog.Info("To device: {0}", builder);
            // The request goes over tcp with the ack flag. A repeated heartbeat sends it again and
            // sets Step_3 again.
            SendToDevice(builder.ToByteArray(), "tcp", true);

            UpdateProgress(3, STEPS_MAX_A, "Requests position over GPRS from tracker...", "Step_3");
         }

         if (strCustomState == "Step_3" && (oDeviceData is CydaTroRP || oDeviceData is CydaTroBinaryReport))
         {
            bFinished = true;
            UpdateProgress(4, STEPS_MAX_A, "Setup completed!", "Completed");
         }

         return bFinished;
      }

      /// <summary>
      /// Every CydaTro command class in this code returns true here.
      /// </summary>
      public override Boolean RequiresAck
      {
         get { return true; }
      }

      public override String Namespace
      {
         get { return "CydaTro"; }
      }
   }
}
