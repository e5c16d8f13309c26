/*
 * Lets a user edit a notifier that sends an outgoing command, and converts between the form's
 * controls and an OutgoingCmdNotifier. FromNotifier translates labels, selects the saved recipient
 * type and hands over to BindControls, which picks the visible panels and fills the lists for that
 * type. The SelectedIndexChanged handlers re-run the same Bind methods as the user changes
 * recipient, user, device, command or transport. ToNotifier reads the selections back, checks the
 * external-server fields and returns the notifier. Command and user lists are read once into
 * lazily filled fields and reused for the rest of the control's life.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Scripting;
using Privitix.Web.UI;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Command.Outgoing;

namespace WelmeRel.WebControls.Notifiers
{
    public class OutgoingCmdNotifierControl : UserControlBase, INotifierControl
    {
        protected Label LabelNotifierType;
        /// <summary>
        /// Items are expected in the order device, back-to-device, external server, with values
        /// DEVICE, PING_BACK and EXT_SERVER as compared below.
        /// </summary>
        protected DropDownList DropDownListRecipiantType;
        protected PlaceHolder PlaceHolderOtherDevice;
        protected DropDownList DropDownListUsers;
        protected DropDownList DropDownListDevices;
        protected DropDownList DropDownListCommands;
        protected DropDownList DropDownListTransport;
        /// <summary>
        /// Shown only for the EXT_SERVER recipient type; holds the TCP and HTTP settings
        /// placeholders.
        /// </summary>
        protected PlaceHolder PlacveHolderExtServer;
        protected PlaceHolder PlaceHolderTcpSettings;
        protected TextBox TextBoxHostname;
        protected TextBox TextBoxPort;
        protected PlaceHolder PlaceHolderHttpSettings;
        protected TextBox TextBoxUrl;
        protected DropDownList DropDownListMode;

        #region INotifierControl Members

        /// <summary>
        /// Loads the existing notifier when iNotifierID is positive so fields not set here keep
        /// their stored values; zero or less starts a new one. Form values then overwrite Name,
        /// application, command, recipient type, transport and mode.
        /// </summary>
        public Notifier ToNotifier(int iNotifierID)
        {
            OutgoingCmdNotifier cmdNotifier = new OutgoingCmdNotifier();
            if (iNotifierID > 0)
            {
                cmdNotifier.LoadByID(iNotifierID);
            }

            cmdNotifier.Name = "Outgoing Command Notifier";
            cmdNotifier.ApplicationID = WebContext.Application.ID;

            // Takes the item text, which equals its value because BindDropDownListCommands builds
            // items with the command name as both.
            cmdNotifier.CommandName = DropDownListCommands.SelectedItem.Text;
            cmdNotifier.RecipiantType = DropDownListRecipiantType.SelectedValue;
            cmdNotifier.Transport = DropDownListTransport.SelectedValue;
            // Mode item values are the integer values of Notifier.NotificationMode, so "1" becomes
            // the enum member with value 1.
            cmdNotifier.Mode = (Notifier.NotificationMode)Int32.Parse(DropDownListMode.SelectedValue);

            // PING_BACK stores -1 as the device; DEVICE stores the selected device, which is also
            // -1 when the device list is empty (see GetDeviceID).
            if (cmdNotifier.RecipiantType == "PING_BACK")
            {
                cmdNotifier.DeviceID = -1;
            }
            else if (cmdNotifier.RecipiantType == "DEVICE")
            {
                cmdNotifier.DeviceID = GetDeviceID();
            }
            else if (cmdNotifier.RecipiantType == "EXT_SERVER")
            {
                // For HTTP the whole URL goes into Hostname and Port is fixed at 80. For TCP both
                // host and a numeric port are required. Any other transport leaves Hostname and
                // Port as loaded.
                if (cmdNotifier.Transport.ToLowerInvariant() == "http")
                {
                    if (!Uri.IsWellFormedUriString(TextBoxUrl.Text, UriKind.Absolute))
                    {
                        throw new FormatException("URL is not in valid format. E.g. http://localhost/eventlistener.php");
                    }
                    cmdNotifier.Hostname = TextBoxUrl.Text.Trim();
                    cmdNotifier.Port = 80;
                }
                else if (cmdNotifier.Transport.ToLowerInvariant() == "tcp")
                {
                    int port = 0;

                    if (!Int32.TryParse(TextBoxPort.Text.Trim(), out port))
                    {
                        throw new FormatException("Port number must be a number");
                    }

                    if (String.IsNullOrEmpty(TextBoxHostname.Text))
                    {
                        throw new InvalidOperationException("No hostname/ip was specified");
                    }

                    cmdNotifier.Hostname = TextBoxHostname.Text.Trim();
                    cmdNotifier.Port = Int32.Parse(TextBoxPort.Text.Trim());
                }
            }

            return cmdNotifier;
        }

        public void FromNotifier(Notifier notifier, Privitix.Text.ITemplateResolver templateResolver)
        {
            OutgoingCmdNotifier cmdNotifier = notifier as OutgoingCmdNotifier;
            if (cmdNotifier != null)
            {
                LabelNotifierType.Text = base.Lang.Server[cmdNotifier.NotifierTypeName];

                DropDownListRecipiantType.Items[0].Text = base.Lang.Server["NOTIFIER_CMD_TYPE_DEVICE"];
                DropDownListRecipiantType.Items[1].Text = base.Lang.Server["NOTIFIER_CMD_TYPE_BACKTODEVICE"];
                DropDownListRecipiantType.Items[2].Text = base.Lang.Server["NOTIFIER_CMD_TYPE_EXTSERVER"];
                // The mode items' current texts serve as language keys and are replaced by their
                // translations.
                DropDownListMode.Items[0].Text = base.Lang.Server[DropDownListMode.Items[0].Text];
                DropDownListMode.Items[1].Text = base.Lang.Server[DropDownListMode.Items[1].Text];
                DropDownListMode.Items[2].Text = base.Lang.Server[DropDownListMode.Items[2].Text];

                foreach (ListItem item in DropDownListRecipiantType.Items)
                {
                    // Selects the item whose value matches the stored recipient type, so
                    // BindControls below branches on the saved type.
                    item.Selected = (item.Value == cmdNotifier.RecipiantType);
                }

                EnsureOneSelected(DropDownListRecipiantType);

                BindControls(cmdNotifier);
            }
        }

        #endregion

        /// <summary>
        /// Cached command list for this control instance; filled on first read of CommandSource.
        /// </summary>
        private List<OutgoingCmd> m_SourceCommands = null;

        /// <summary>
        /// Builds the list from every GateCmd flagged Outgoing, keeping the first of each name and
        /// sorting case-insensitively, e.g. "beta", "Alpha" become Alpha, beta.
        /// </summary>
        protected virtual IEnumerable<OutgoingCmd> CommandSource
        {
            get
            {
                if (m_SourceCommands == null)
                {
                    m_SourceCommands = new List<OutgoingCmd>();

                    IEnumerable<GateCmd> lstCmds = GateCmdReader.GetSingleton().GetAll();

                    foreach (GateCmd cmd in lstCmds)
                    {
                        if (cmd.Outgoing)
                        {
                            // NOTE: Use comparision of names only, due to problem having Equals overriden in an abstract base class (the GateCmd)

                            if (m_SourceCommands.Exists(delegate(OutgoingCmd c) { return c.Name == cmd.Name; }) == false)
                            {
                                m_SourceCommands.Add((OutgoingCmd)(object)cmd);
                            }
                        }
                    }

                    m_SourceCommands.Sort(delegate(OutgoingCmd a, OutgoingCmd b)
                    {
                        return a.Name.ToLowerInvariant().CompareTo(b.Name.ToLowerInvariant());
                    }
                    );                    
                }

                return m_SourceCommands;
            }
        }

        /// <summary>
        /// Cached user list for this control instance; filled on first read of UserSource.
        /// </summary>
        private List<GateUserBag> m_SourceUsers = null;

        protected virtual IEnumerable<GateUserBag> UserSource
        {
            get
            {
                if (m_SourceUsers == null)
                {
                    GateUserReader reader = new GateUserReader();
                    m_SourceUsers = new List<GateUserBag>(reader.GetGateUserByApplication(WebContext.Application.ID));
                    // Sorts by name ignoring case; a pair where either name is null compares as
                    // equal, so those users have no fixed position.
                    m_SourceUsers.Sort(delegate(GateUserBag a, GateUserBag b) 
                    { 
                        if( a.Name == null || b.Name == null)
                            return 0;
                        return a.Name.ToLowerInvariant().CompareTo(b.Name.ToLowerInvariant()); 
                    }
                    );
                }

                return m_SourceUsers;
            }
        }

        #region Notifier "logic"

        /// <summary>
        /// The mode selection comes first; after it, the code branches on the recipient type
        /// currently selected in the dropdown. A null cmdNotifier, as passed when the recipient
        /// type changes, binds defaults. A notifier with a positive ID restores its saved
        /// selections.
        /// </summary>
        protected virtual void BindControls(OutgoingCmdNotifier cmdNotifier)
        {

            // NOTE: We must do this binding first, otherwise we will not have any
            // index item selected in the DropDownList... (due to other SelectedIndexChanged event handlers)

            if (cmdNotifier != null)
            {
                foreach (ListItem modeItem in DropDownListMode.Items)
                {
                    modeItem.Selected = Int32.Parse(modeItem.Value) == (int)cmdNotifier.Mode;
                }

                EnsureOneSelected(DropDownListMode);
            }

            if (DropDownListRecipiantType.SelectedValue == "PING_BACK")
            {
                PlacveHolderExtServer.Visible = false;
                PlaceHolderOtherDevice.Visible = false;

                // Back-to-device shows every outgoing command and a fixed transport set,
                // defaulting to tcp for a new notifier.
                DropDownListTransport.Visible = true;
                
                if (cmdNotifier != null && cmdNotifier.ID > 0)
                {
                    BindDropDownListCommands(cmdNotifier.CommandName, null);
                    BindDropDownListTransport(cmdNotifier.Transport, new string[] { "tcp", "http", "sms" });
                }
                else
                {
                    BindDropDownListCommands(null, null);
                    BindDropDownListTransport("tcp", new string[] { "tcp", "http", "sms" });
                }
            }
            else if (DropDownListRecipiantType.SelectedValue == "DEVICE")
            {
                PlacveHolderExtServer.Visible = false;
                PlaceHolderOtherDevice.Visible = true;

                if (cmdNotifier != null && cmdNotifier.ID > 0)
                {
                    // The device is loaded to find its owner. The users list must be bound first
                    // because BindDropDownListDevices reads the selected user to decide which
                    // devices to list.
                    Device dev = new Device();
                    dev.LoadByID(cmdNotifier.DeviceID);

                    BindDropDownListUsers(dev.DeviceOwnerID);
                    BindDropDownListDevices(cmdNotifier.DeviceID);

                    // Fills commands and transports from the device definition. The saved
                    // transport is then selected by comparing its lower-cased value with each
                    // item's text.
                    BindSupportedCommands(cmdNotifier.CommandName, cmdNotifier.DeviceID);

                    foreach (ListItem transportItem in DropDownListTransport.Items)
                    {
                        transportItem.Selected = (cmdNotifier.Transport.ToLowerInvariant() == transportItem.Text);
                    }

                    EnsureOneSelected(DropDownListTransport);
                }
                else
                {
                    BindDropDownListUsers(-1);
                    BindDropDownListDevices(-1);
                    // For a new notifier the device is the first or selected device of the default
                    // user, or -1 when that user has none.
                    BindSupportedCommands(null, GetDeviceID());
                }
            }
            else if (DropDownListRecipiantType.SelectedValue == "EXT_SERVER")
            {
                PlacveHolderExtServer.Visible = true;
                PlaceHolderOtherDevice.Visible = false;
                DropDownListTransport.Visible = true;

                // External servers can only use the _ExternalNotification command, so the filter
                // leaves at most that one item.
                BindDropDownListCommands("_ExternalNotification", delegate(OutgoingCmd cmd) { return cmd.Name == "_ExternalNotification"; });

                if (cmdNotifier != null && cmdNotifier.ID > 0)
                {
                    BindDropDownListTransport(cmdNotifier.Transport, new string[] { "tcp", "http" });

                    // HTTP stores the URL in Hostname, so it goes back to the URL box; any other
                    // transport fills host and port.
                    if (DropDownListTransport.SelectedValue.ToLowerInvariant() == "http")
                    {                        
                        TextBoxUrl.Text = cmdNotifier.Hostname;
                    }
                    else
                    {                        
                        TextBoxHostname.Text = cmdNotifier.Hostname;
                        TextBoxPort.Text = cmdNotifier.Port.ToString();
                    }
                }
                else
                {
                    BindDropDownListTransport("tcp", new string[] { "tcp", "http" });
                }

                // NOTE: I cant seem to figure out this asp.net/ajax bug. If you bind the DroDownListTransport, it will
                // raise the SelectedIndexChanged event. Which will cause a stack overflow..

                DropDownListTransport_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// Rebuilds the command list from CommandSource, keeping commands that pass fncFilter (null
        /// keeps all) and selecting the one named strSelectedCommand. When nothing matches, no item
        /// is marked selected.
        /// </summary>
        public void BindDropDownListCommands(string strSelectedCommand, Predicate<OutgoingCmd> fncFilter)
        {
            DropDownListCommands.Items.Clear();

            foreach (OutgoingCmd cmd in CommandSource)
            {
                if (fncFilter == null || fncFilter(cmd))
                {
                    ListItem item = new ListItem(cmd.Name, cmd.Name);
                    item.Selected = (cmd.Name == strSelectedCommand);

                    DropDownListCommands.Items.Add(item);
                }
            }

            EnsureOneSelected(DropDownListCommands);
        }

        /// <summary>
        /// Lists every user of the current application, using the user Id as item value, and
        /// selects iSelectedUserID; -1 selects none.
        /// </summary>
        protected virtual void BindDropDownListUsers(int iSelectedUserID)
        {
            DropDownListUsers.Items.Clear();

            foreach (GateUserBag user in UserSource)
            {
                ListItem item = new ListItem(user.Name, user.Id.ToString());
                item.Selected = (iSelectedUserID == user.Id);

                DropDownListUsers.Items.Add(item);
            }

            EnsureOneSelected(DropDownListUsers);
        }

        /// <summary>
        /// Lists devices owned by the selected user. If that selection is not an integer (e.g. an
        /// empty list), the device list is not cleared and keeps its previous items.
        /// </summary>
        protected virtual void BindDropDownListDevices(int iSelectedDeviceID)
        {
            int iUserID = 0;
            if (Int32.TryParse(DropDownListUsers.SelectedValue, out iUserID))
            {
                DeviceReader reader = new DeviceReader();
                DropDownListDevices.Items.Clear();
                foreach (DeviceBag device in reader.GetByOwnerID(iUserID))
                {
                    ListItem item = new ListItem(device.Name, device.ID.ToString());
                    item.Selected = (iSelectedDeviceID == device.ID);

                    DropDownListDevices.Items.Add(item);
                }
            }

            EnsureOneSelected(DropDownListDevices);
        }
        
        /// <summary>
        /// Rebuilds the transport list, marking strSelected. A "gprs" entry expands to tcp and udp,
        /// so { "gprs", "sms" } yields tcp, udp, sms.
        /// </summary>
        protected virtual void BindDropDownListTransport(string strSelected, IEnumerable<string> transports)
        {
            DropDownListTransport.Items.Clear();

            if (transports != null)
            {
                foreach (string t in transports)
                {
                    if (t == "gprs")
                    {
                        ListItem ti = new ListItem("tcp", "tcp");
                        ti.Selected = (ti.Value == strSelected);

                        DropDownListTransport.Items.Add(ti);

                        ListItem ui = new ListItem("udp", "udp");
                        ui.Selected = (ui.Value == strSelected);

                        DropDownListTransport.Items.Add(ui);
                    }
                    else
                    {
                        ListItem ti = new ListItem(t, t);
                        ti.Selected = (ti.Value == strSelected);

                        DropDownListTransport.Items.Add(ti);
                    }
                }
            }            

            // Placeholder with value -1 so the list is never empty.
            if (DropDownListTransport.Items.Count == 0)
            {
                DropDownListTransport.Items.Add(new ListItem("No Transports available", "-1"));
            }

            EnsureOneSelected(DropDownListTransport);
        }

        /// <summary>
        /// Populate the DropDownListCommands and DropDownListTransport based on the supported commands found in the device definition of the specified device. 
        /// </summary>
        protected virtual void BindSupportedCommands(string strCommandName, int iDeviceID)
        {
            // Made visible up front; hidden again below only when no command is found.
            DropDownListTransport.Visible = true;

            // For a device ID of zero or less, commands are not rebound, so the list keeps its
            // current items unless it is empty.
            if (iDeviceID > 0)
            {
                Device dev = new Device();
                dev.LoadByID(iDeviceID);
                
                // Empty when the device has no definition, in which case the filter below rejects
                // every command.
                List<DeviceDefinitionCommandProperty> cmdsSupported = new List<DeviceDefinitionCommandProperty>();

                if (dev.DeviceDefinition != null)
                {
                    cmdsSupported.AddRange(dev.DeviceDefinition.SupportedCommands);
                }

                // Keeps only outgoing commands named in the definition's SupportedCommands, e.g. a
                // definition listing "Reboot" leaves just Reboot if it is an outgoing command.
                BindDropDownListCommands(strCommandName, delegate(OutgoingCmd cmd)
                {
                    return cmdsSupported.Exists(delegate(DeviceDefinitionCommandProperty ddp)
                    {
                        return ddp.CommandName == cmd.Name;
                    }
                    );
                }
                );

                if (DropDownListCommands.Items.Count > 0)
                {
                    DeviceDefinitionCommandProperty ddp = cmdsSupported.Find(delegate(DeviceDefinitionCommandProperty o)
                    { 
                        return o.CommandName == DropDownListCommands.SelectedItem.Text; 
                    });

                    // The transports come from the definition entry of the currently selected
                    // command, and none is preselected.
                    BindDropDownListTransport(null, ddp.Transports);
                }
            }

            // The "No Commands found" item has value -1; the transport list is hidden because no
            // command can be sent.
            if (DropDownListCommands.Items.Count == 0)
            {
                DropDownListCommands.Items.Add(new ListItem("No Commands found", "-1"));                
                DropDownListTransport.Visible = false;
            }
        }

        #endregion // Notifier "logic"
    
        /// <summary>
        /// Returns the selected device's ID, or -1 when the device list has no items.
        /// </summary>
        private int GetDeviceID()
        {
            int iDeviceID = -1;
            if (DropDownListDevices.Items.Count > 0)
            {
                iDeviceID = Int32.Parse(DropDownListDevices.SelectedValue);
            }

            return iDeviceID;
        }

        #region Control events
        /// <summary>
        /// Back-to-device rebinds the full list keeping the selection. Other types rebind from the
        /// device definition so the transports match the newly chosen command.
        /// </summary>
        protected void DropDownListCommands_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DropDownListRecipiantType.SelectedValue == "PING_BACK")
            {
                BindDropDownListCommands(DropDownListCommands.SelectedItem.Text, null);
            }
            else
            {
                BindSupportedCommands(DropDownListCommands.SelectedItem.Text, GetDeviceID());
            }
        }

        /// <summary>
        /// Switching recipient type rebinds everything from defaults, discarding earlier selections
        /// for the other type.
        /// </summary>
        protected void DropDownListRecipiantType_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindControls(null);
        }

        /// <summary>
        /// Devices must be rebound before GetDeviceID so the commands reflect a device of the newly
        /// chosen user.
        /// </summary>
        protected void DropDownListUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindDropDownListDevices(-1);
            BindSupportedCommands(null, GetDeviceID());
        }

        protected void DropDownListDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindSupportedCommands(null, GetDeviceID());
        }

        /// <summary>
        /// Only for external servers: HTTP shows the URL box, any other transport shows host and
        /// port.
        /// </summary>
        protected void DropDownListTransport_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DropDownListRecipiantType.SelectedValue == "EXT_SERVER")
            {
                if (DropDownListTransport.SelectedValue.ToLowerInvariant() == "http")
                {
                    PlaceHolderHttpSettings.Visible = true;
                    PlaceHolderTcpSettings.Visible = false;
                }
                else
                {
                    PlaceHolderHttpSettings.Visible = false;
                    PlaceHolderTcpSettings.Visible = true;
                }
            }
        }
        #endregion // Control events

        /// <summary>
        /// Walks the items in order and clears Selected on every item after the first selected one,
        /// so at most one stays selected; a list with none selected is left unchanged.
        /// </summary>
        private static void EnsureOneSelected(DropDownList list)
        {
            bool hasSelected = false;
            foreach (ListItem item in list.Items)
            {
                if (hasSelected) item.Selected = false;
                if (item.Selected) hasSelected = true;
            }
        }
    }
}
