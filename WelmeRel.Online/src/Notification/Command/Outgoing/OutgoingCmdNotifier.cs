/*
 * A notifier that, at start and/or end depending on Mode, builds a command routed to a device and
 * sends it to the server as the system user. The parameters are the stage, the saved event's ID
 * and every variable the context's template resolver supports. Values are trimmed when the command
 * is "_ExternalNotification". Settings live in OutgoingCmdNotifierDAOSQL, while Hostname and Port
 * live on a Device loaded lazily from DeviceID. For recipient type "EXT_SERVER", Update creates a
 * backing user and device named "CMD_NOT_<id>", and asks the server to remove that user once the
 * notifier is removed or switches type.
 */
using System;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Text;
using WelmeRel.Online.Directory;
using Privitix.Templating;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Tcp;
using Privitix.Message;
using System.Collections.Generic;
using WelmeRel.Online.Notification.Command.Outgoing.DAO;
using Privitix.DAO;
using Privitix.Directory;
using System.Globalization;
using System.Text;
using System.Collections;


namespace WelmeRel.Online.Notification.Command.Outgoing
{
    #region OutgoingCmdNotifier

    [Loadable(Description = "Send outgoing command to device", Installable = true)]
    public class OutgoingCmdNotifier : Notifier
    {
        #region Members

        /// <summary>
        /// Set by Remove to this notifier's ID, because Update needs it to find the
        /// "CMD_NOT_&lt;id&gt;" user after removal.
        /// </summary>
        private int _iTmpRemoveID = -1; // Used when removing embedded user when saving notifier
        /// <summary>
        /// Cache for the Device property; cleared by the RecipiantType setter so a fresh device is
        /// built.
        /// </summary>
        private Device _dev = null;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Create new OutgoingCmdNotifier.
        /// </summary>
        public OutgoingCmdNotifier()
        {
            SetDaoObject(new OutgoingCmdNotifierDAOSQL());
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the variable dependecies.
        /// </summary>
        /// <value>The variable dependencies.</value>
        public override List<TemplateVariable> VariableDependencies
        {
            get 
            {
                // A new empty list on every call, so this notifier declares no variable
                // dependencies.
                return new List<TemplateVariable>();
            }
        }


        public override string NotifierTypeName
        {
            get
            {
                return "Command";
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Notifies the specified context.
        /// </summary>
        /// <param name="context">The notification context.</param>
        public override void Notify(NotificationContext context)
        {
            // Start mode sends only on Notify, End only on NotifyEnd, Both on each; the stage
            // parameter tells them apart.
            if (Mode == NotificationMode.Start || Mode == NotificationMode.Both)
            {
                DoNotify(context, "start");
            }
        }

        /// <summary>
        /// Notifies the end.
        /// </summary>
        /// <param name="context">The notification context.</param>
        public override void NotifyEnd(NotificationContext context)
        {
            if (Mode == NotificationMode.End || Mode == NotificationMode.Both)
            {
                DoNotify(context, "end");
            }
        }

        /// <summary>
        /// Does the notify.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="stage">The stage.</param>
        protected virtual void DoNotify(NotificationContext context, string stage)
        {
            // The configured device is the default target. For "PING_BACK" the target is picked
            // from the context's device and user instead.
            int deviceID = DeviceID;

            if (RecipiantType == "PING_BACK")
            {
                deviceID = _ResolveDevice(context.DeviceID, context.UserID);
            }

            // The route is "device", the device ID and the lower-cased transport. A null Transport
            // throws here.
            OutgoingNotificationCmdBuilder cmdBuilder = new OutgoingNotificationCmdBuilder(new ROUTE("device", deviceID.ToString(), Transport.ToLowerInvariant()), CommandName);
            cmdBuilder.AddParam("stage", stage);
            
            // Save events in order to avoid updating this object in two places.
            if (context.Events.LongID == 0)
                context.Events.Update();

            // Invariant formatting keeps the ID free of culture-specific separators.
            cmdBuilder.AddParam("id", context.Events.LongID.ToString(NumberFormatInfo.InvariantInfo));
            TemplateParser parser = new TemplateParser();
            foreach (TemplateVariable variableKey in context.TemplateResolver.SupportedVariables)
            {
                TemplateVariable templVar = context.TemplateResolver.Resolve(parser, variableKey.Key);
                // A variable the resolver cannot resolve is still sent, with an empty value.
                string strVariableValue = templVar == null ? string.Empty : templVar.Value;

                // External commands needs to worry about max param/data length in external protocols.
                if (CommandName == "_ExternalNotification")
                {
                    // Trim variable length or else this might screw up the command.
                    strVariableValue = _TrimLongArguments(variableKey.Key, strVariableValue);
                }

                cmdBuilder.AddParam(variableKey.Key, strVariableValue);
            }

            // The command is made up of the stage, the ID and one parameter per supported
            // variable, each added as an FRVAL sentence.
            SendCommand(cmdBuilder);
        }

        /// <summary>
        /// Computes a length budget for one parameter and cuts the value to it. Budget = 255 - 13 -
        /// key length, minus 5 if the key is non-ASCII or contains a protocol special character,
        /// and minus 5 more for a similar value condition. For example, key "message" (7) gives
        /// 235. A 300-character plain ASCII value with no special characters in its first 235 is
        /// cut to 235; if the value has any non-ASCII character the budget drops to 230.
        /// </summary>
        private string _TrimLongArguments(string strKey, string strValue)
        {
            const int iMaxLength = 255;

            int iSafeLength = iMaxLength;

            iSafeLength -= 13; // Cmd header and line endings.

            // Calc varieble key size and make sure that all character does not contain 
            // any protocol special characters. If so set it to unsafe size because the 
            // server must be able to resize it.
            iSafeLength -= strKey.Length;
            
            // Protocol special characters; their presence costs 5 characters of budget.
            char[] specialChars = { '$', '!', ',', '*', '\r', '\n' };

            // The UTF-8 byte count differs from the UTF-16 length only when non-ASCII characters
            // are present.
            if (Encoding.UTF8.GetByteCount(strKey) != strKey.Length || strKey.IndexOfAny(specialChars) != -1)
                iSafeLength -= 5;

            // Same thing here...
            if (Encoding.UTF8.GetByteCount(strValue) != strValue.Length)
                iSafeLength -= 5;
            else if (strValue.IndexOfAny(specialChars, 0, Math.Min(strValue.Length, iSafeLength)) != -1)
                iSafeLength -= 5;

            // Trim length!
            if (strValue.Length > iSafeLength)
                return strValue.Substring(0, iSafeLength);

            // Values within budget are returned unchanged.
            return strValue;
        }

        /// <summary>
        /// Looks through the user's devices that support this command. It returns the original
        /// device if that device is among them, otherwise the last one listed. With no matches it
        /// returns the original. For example, original 7 and list [3, 9] returns 9, while list [3,
        /// 7, 9] stops at 7.
        /// </summary>
        private int _ResolveDevice(int iOrgDeviceID, int iUserID)
        {
            int iRetDeviceID = iOrgDeviceID;

            DeviceReader reader = new DeviceReader();
            IEnumerable<DeviceBag> lstDeviceBags = reader.GetByOwnerIDAndCommand(iUserID, CommandName);

            foreach (DeviceBag dvb in lstDeviceBags)
            {
                iRetDeviceID = dvb.ID;
                if (dvb.ID == iOrgDeviceID)
                {
                    break; // Break if we found the actual device.
                }
            }

            return iRetDeviceID;
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        protected virtual void SendCommand(FRCMD cmd)
        {
            // The same SystemUser is the switched identity and the one the client connects with;
            // the switch is undone when the using block ends.
            SystemUser su = new SystemUser();
            using (AuthenticationManager.SwitchUser(su))
            {
                WelmeRelClientDirect client = new WelmeRelClientDirect();
				try
				{
				    client.Connect(su);
                    // Sends the command straight to the server. A QueueBusyException below drops
                    // the notification without an error, and any other exception propagates.
                    client.CmdToServer(cmd);
                    client.Disconnect();
				}
                catch (Privitix.Message.QueueBusyException)
                {
                    // Currently we're going to just ignore this one.
                }
				catch (System.Exception) 
				{
                    throw;
				}               
            }
        }

        /// <summary>
        /// Gets the virtual path to the ASCX that provides the logic to configure this instance.
        /// </summary>
        /// <value>
        /// The configuration's <c>ascx</c> control file path.
        /// </value>
        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/Notifiers/OutgoingCmdNotifierControl.ascx"; }
        }

        public string CommandName
        {
            get { return CmdDAO.CommandName; }
            set { CmdDAO.CommandName = value; }
        }

        public int DeviceID
        {
            get { return CmdDAO.DeviceID; }
            set { CmdDAO.DeviceID = value; }
        }

        public string Transport
        {
            get { return CmdDAO.Transport; }
            set { CmdDAO.Transport = value; }
        }

        public string RecipiantType
        {
            get { return CmdDAO.RecipiantType; }
            set
            {
                // Entering "EXT_SERVER" from another type, or setting "PING_BACK", clears DeviceID
                // to -1. It also drops a cached device that has a positive ID, so the Device
                // property builds a new, unsaved one.
                if ((CmdDAO.RecipiantType != "EXT_SERVER" && value == "EXT_SERVER") || value == "PING_BACK")
                {
                    DeviceID = -1;
                    if (_dev != null && _dev.ID > 0)
                    {
                        _dev = null;
                    }
                }
                CmdDAO.RecipiantType = value;
            }
        }

        public string Hostname
        {
            // Hostname and Port read and write the Device, not the DAO; calling them may load the
            // device from DeviceID.
            get { return Device.StaticIP; }
            set { Device.StaticIP = value; }
        }

        public int Port
        {
            get { return Device.StaticPort; }
            set { Device.StaticPort = value; }
        }

        protected virtual Device Device
        {
            get
            {
                // Built once per instance, or again after the RecipiantType setter clears it. The
                // device is loaded only when DeviceID is positive, otherwise it starts empty and
                // unsaved.
                if (_dev == null)
                {
                    _dev = new Device();
                    if (DeviceID > 0)
                    {
                        _dev.LoadByID(DeviceID);
                    }
                }

                return _dev;
            }
        }

        protected virtual OutgoingCmdNotifierDAOSQL CmdDAO
        {
            get { return (OutgoingCmdNotifierDAOSQL)DaoBaseObject; }
        }

        public override void Remove()
        {
            // The ID is captured before base.Remove so Update can still locate the "CMD_NOT_"
            // user.
            _iTmpRemoveID = ID;
            base.Remove();
        }

        public override void Update()
        {
            // The removal flag is read before base.Update persists the notifier.
            bool bRemoveUser = IsMarkedForRemoval;
            base.Update();
            if (bRemoveUser || RecipiantType != "EXT_SERVER")
            {
                // On removal the ID saved by Remove is used; otherwise the current ID is used,
                // because the recipient type is no longer "EXT_SERVER".
                _iTmpRemoveID = bRemoveUser ? _iTmpRemoveID : ID; // Remove device if R_TYPE is not EXT_SERVER anymore and notifier is still active.
                var dev = new Device();
                var usrSysRemove = new GateUser();
                try
                {
                    // A NotFoundException here, when no such user exists, is caught below and
                    // skips the removal command.
                    usrSysRemove.LoadByUsername("CMD_NOT_" + _iTmpRemoveID.ToString());
                    using (AuthenticationManager.SwitchUser(new WelmeRel.Online.Directory.SystemUser()))
                    {
                        var client = new WelmeRelClientTrust();
                        client.ConnectTrusted();
                        // Removal goes through a trusted client connection opened under a system
                        // user identity.
                        client.CmdToServer(new RemoveUserCmdBuilder(usrSysRemove.ID, true));
                        client.Disconnect();
                    }
                }
                catch (Privitix.DAO.NotFoundException) {}
            }
            else
            {
                if (RecipiantType == "EXT_SERVER")
                {
                    // A device without a positive ID has not been saved yet. It gets an owner
                    // user, an external-server definition and a "CMD_NOT_<id>" name, which needs
                    // the ID assigned by the first base.Update.
                    if (Device.ID <= 0)
                    {
                        GateUser usrSys = new GateUser();
                        try
                        {
                            usrSys.LoadByUsername("CMD_NOT_" + ID.ToString());
                        }
                        catch (Privitix.DAO.NotFoundException nfe)
                        {
                            // A missing user is created inactive under the "CMD_NOT_<id>" name.
                            usrSys.Username = "CMD_NOT_" + ID.ToString();
                            usrSys.IsActivated = false;
                            usrSys.Update();
                        }
                        WelmeRel.Online.Directory.ReferenceDevice.ExternalServerDeviceDefinition def = new WelmeRel.Online.Directory.ReferenceDevice.ExternalServerDeviceDefinition();
                        def.Load();

                        Device.DeviceName = "CMD_NOT_" + ID.ToString();
                        Device.DeviceOwnerID = usrSys.ID;
                        Device.ProtocolID = "WelmeRel";
                        Device.DeviceDefinitionID = def.ID;
                    }
                    Device.AllowDuplicateStaticIpOnSave();
                    // The device is saved even when another device has the same static IP.
                    Device.Update();
                    DeviceID = Device.ID;
                    // Saves a second time so the DeviceID just copied from the saved device is
                    // persisted.
                    base.Update();
                }
            }
        }

        public override bool Equals(object obj)
        {
            bool bRetVal = false;

            OutgoingCmdNotifier f = obj as OutgoingCmdNotifier;
            if (f != null)
            {
                // Two notifiers compare equal when their hash codes match.
                bRetVal = f.GetHashCode().Equals(this.GetHashCode());
            }

            return bRetVal;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Multiply-and-XOR over transport, command, recipient type, hostname, port, device
                // ID and mode, wrapping on overflow. Null strings hash as the empty string.
                // Hostname and Port may load the device.
                int hash = 486187739;
                // Suitable nullity checks etc string if you want
                hash = (hash * 16777619) ^ (Transport == null ? string.Empty.GetHashCode() : Transport.GetHashCode());
                hash = (hash * 16777619) ^ (CommandName == null ? string.Empty.GetHashCode() : CommandName.GetHashCode());
                hash = (hash * 16777619) ^ (RecipiantType == null ? string.Empty.GetHashCode() : RecipiantType.GetHashCode());
                hash = (hash * 16777619) ^ (Hostname == null ? string.Empty.GetHashCode() : Hostname.GetHashCode());
                hash = (hash * 16777619) ^ Port.GetHashCode();
                hash = (hash * 16777619) ^ DeviceID.GetHashCode();
                hash = (hash * 16777619) ^ Mode.GetHashCode();
                return hash;
            }
        }

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // DeviceID is not exported; the endpoint travels as Hostname and Port.
            writer.WriteValue("CommandName", CommandName);
            writer.WriteValue("Transport", Transport);
            writer.WriteValue("NotificationMode", Mode);
            writer.WriteValue("RecipiantType", RecipiantType);
            writer.WriteValue("Hostname", Hostname);
            writer.WriteValue("Port", Port);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            CommandName = node.ReadValue<string>("CommandName");
            // Setting -1 before Hostname and Port means, when no device is cached, that the lazy
            // Device property builds a new unsaved device instead of loading one. The two imported
            // values are then written to that device.
            DeviceID = -1;
            Transport = node.ReadValue<string>("Transport");
            // Enum.Parse throws if the stored mode name is not a NotificationMode member.
            Mode = (NotificationMode)Enum.Parse(typeof(NotificationMode), node.ReadValue<string>("NotificationMode"));
            RecipiantType = node.ReadValue<string>("RecipiantType");
            Hostname = node.ReadValue<string>("Hostname");
            Port = node.ReadValue<int>("Port");
        }

        #endregion Methods
    }
    #endregion OutgoingCmdNotifier

    #region OutgoingNotificationCmdBuilder
    public class OutgoingNotificationCmdBuilder : FRCMD
    {
        /// <summary>
        /// Create new instance of $PFRCM command.
        /// </summary>
        /// <param name="route">Command's route.</param>
        /// <param name="strCmdName">Command name.</param>
        public OutgoingNotificationCmdBuilder(ROUTE route, string strCmdName) : base(null, strCmdName, ParameterType.Nmea, 0, null)
        {
            SetRoute(route);
        }

        /// <summary>
        /// Add cmd parameter
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="val">Value.</param>
        public void AddParam(string key, string val)
        {
            // Note that this does not perform any container placement checks
            AddSentence(new FRVAL(key, val).ToSentence());
        }
    }
    #endregion
}
