/*
 * Builds the device overview for the current user. CreateContent loads every device definition and
 * gate command once, then walks the devices owned by UserID. For each device it finds the
 * definition, resolves the track filter settings name, loads the mapper by the device's
 * MsgFieldDictionaryID and keeps the supported commands the user may run, then wraps all of it in
 * a DeviceElement. The elements are sorted by type name and bound to deviceRepeater, whose
 * ItemDataBound handler fills each row's nested field, command and one-wire repeaters. The two
 * command privilege flags are cached per control instance, so each privilege is checked at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;

using Privitix;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Directory;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.WebControls.Overview
{

    [LoadableAttribute(Description = "Device Overview.", Installable = false)]
    public class DeviceOverview : OverviewProvider
    {
        /// <summary>
        /// Shared by all instances; in this class it only records exceptions thrown while matching
        /// commands.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Top-level repeater with one item per DeviceElement; DeviceRepeater_ItemDataBound fills
        /// the nested repeaters inside each item.
        /// </summary>
        protected Repeater deviceRepeater;
        #region OverviewProvider Members
        public override string VirtualASCXFilePath { get { return "~/WebControls/Overview/DeviceOverview.ascx"; } }

        public override int LoadOrder { get { return 30; } }

        /// <summary>
        /// Uses the session passed in, whereas the command privilege properties below read
        /// Session.CurrentSession.
        /// </summary>
        public override bool HasAccess(Privitix.Directory.Session session)
        {
            return session.CheckApplicationPrivilege("_ReadDeviceAll");
        }

        protected override void CreateContent()
        {
            WelmeRel.Online.Directory.DeviceDefinitionReader devDefReader = new WelmeRel.Online.Directory.DeviceDefinitionReader();
            // Loaded once and scanned linearly for each device; the scan at the inner loop has no
            // break, so if two definitions share an ID the last one wins.
            List<DeviceDefinition> devDefList = new List<DeviceDefinition>(devDefReader.LoadAll());

            DeviceReader deviceReader = new DeviceReader();
            List<DeviceElement> deviceElements = new List<DeviceElement>();

            // Generating list of devices
            GateCmdReader gateCmdReader = new GateCmdReader();
            // Fetched once for all devices rather than once per device.
            List<GateCmd> allCommands = new List<GateCmd>(gateCmdReader.GetAll(true));
            foreach (DeviceBag device in deviceReader.GetByOwnerID(this.UserID))
            {
                DeviceDefinition devDef = null;
                foreach (DeviceDefinition dd in devDefList)
                {
                    if (device.DeviceDefinitionID == dd.ID)
                    {
                        devDef = dd;
                    }
                }

                // Some weird data might exist, which our reader skips. For example
                // replymobile, when we don't support it.
                if (devDef != null && !(devDef is Online.Directory.Email.EmailDeviceDefinition))
                {
                    // The filterSettings exist on the deviceDef instead of on the device directly.
                    if (devDef.TrackFilterSettingsGuid == Guid.Empty)
                    {
                        devDef.TrackFilterSettingsName = "Default";
                    }
                    else
                    {
                        Online.PostProcessing.TrackFilterSettings filterSettings = new WelmeRel.Online.PostProcessing.TrackFilterSettings();
                        filterSettings.LoadByGuid(devDef.TrackFilterSettingsGuid);
                        if (filterSettings.ID > 0)
                            devDef.TrackFilterSettingsName = filterSettings.Name;
                        else
                            devDef.TrackFilterSettingsName = "Default";
                    }

                    DeviceDefinitionMapper deviceDefinitionMapper = new DeviceDefinitionMapper();
                    // The mapper is keyed by the device's MsgFieldDictionaryID, not by anything on
                    // the definition.
                    deviceDefinitionMapper.LoadByID(device.MsgFieldDictionaryID);

                    List<string> commands = new List<string>();
                    // A supported command is listed only if a gate command with exactly the same
                    // name exists and the user holds the matching right: the special right for
                    // Special commands, the ordinary right otherwise. Names with no gate command
                    // are dropped.
                    foreach (DeviceDefinitionCommandProperty commandProp in devDef.SupportedCommands)
                    {
                        foreach (GateCmd gateCmd in allCommands)
                        {
                            try
                            {
                                if (gateCmd.Name == commandProp.CommandName)
                                {
                                    if (gateCmd.Special)
                                    {
                                        if (RightExecuteSpecialCommandAll)
                                            commands.Add(commandProp.CommandName);
                                    }
                                    else
                                    {
                                        if (RightExecuteCommandAll)
                                            commands.Add(commandProp.CommandName);
                                    }
                                    // Stops at the first gate command with a matching name even
                                    // when the right was missing, so a later gate command with the
                                    // same name is never considered.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception is logged and the scan moves on to the next gate
                                // command, so one bad entry does not abort the page.
                                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                            }
                        }
                    }
                    // Case-insensitive invariant ordering, so for example "reboot" sorts before
                    // "Status".
                    commands.Sort(delegate(string a, string b) { return String.Compare(a, b, StringComparison.InvariantCultureIgnoreCase); });
                    deviceElements.Add(new DeviceElement(device, deviceDefinitionMapper, devDef, commands));
                }
            }
            // List.Sort is not stable, so devices sharing a display name may appear in any order
            // relative to each other.
            deviceElements.Sort(delegate(DeviceElement a, DeviceElement b) { return String.Compare(a.TypeName, b.TypeName, StringComparison.InvariantCultureIgnoreCase); });
            deviceRepeater.DataSource = deviceElements;
            deviceRepeater.DataBind();
        }
        #endregion

        protected class DeviceElement
        {
            /// <summary>
            /// Flattens the device, mapper and definition into read-only properties for data
            /// binding. It reads localized labels from Session.CurrentSession, so a current session
            /// with a locale must exist.
            /// </summary>
            public DeviceElement(DeviceBag device, DeviceDefinitionMapper mapper, DeviceDefinition definition, List<string> commands)
            {
                this.ID = device.ID;
                this.TypeName = definition.DisplayName;
                this.MapperID = mapper.ID;
                this.MapperName = mapper.Name;
                this.FieldEntries = mapper.FieldEntries;
                this.IMEI = device.IMEI;
                this.DeviceIdentifierLabel = definition.DeviceIdentifierLabel;
                this.Commands = commands;
                this.PhoneNumber = device.MSISDN.ToString();

                // GPS-movement trips get a fixed label. Other trips get "Device Input - {0}"
                // filled with the trip's output field name. ExtendedIdle is set only in that
                // second branch and stays null for GPS movement, which WriteOptionalData renders
                // as nothing.
                if (mapper.TripDefinition.Type == TripDefinitionType.GpsMovement)
                {
                    this.TripDefinition = Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["GenericComponents"].Server["GPS movement"];
                }
                else
                {
                    string inputDefFormat = Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["GenericComponents"].Server["Device Input - {0}"];
                    this.ExtendedIdle = mapper.TripDefinition.ExtendedIdle ? Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["GenericComponents"].Server["With Extended Idle state"] : "";
                    this.TripDefinition = String.Format(inputDefFormat, mapper.TripDefinition.OutMessageField.Value.Name);
                }
                this.MinimumIdleTime = mapper.TripDefinition.MinimumIdleTime;
                this.TrackFilterSettingsName = definition.TrackFilterSettingsName;
                // Produces one entry per variable the definition supports. It reuses the device's
                // bag when the names match exactly (case-sensitive), and otherwise builds a
                // placeholder with an empty OneWireID, so every supported variable gets a row even
                // when nothing is assigned. Device bags whose names the definition does not list
                // are left out.
                List<OneWireBag> allOneWireBags = new List<OneWireBag>(device.OneWireVariables);
                List<OneWireBag> allSupportedOneWireBags = new List<OneWireBag>();
                foreach (string oneWireVariableName in definition.SupportedOneWireVariables)
                {
                    OneWireBag oneWireBag = allOneWireBags.Find(delegate(OneWireBag p) { return p.VariableName == oneWireVariableName; });

                    if (oneWireBag == null)
                    {
                        OneWireBag emptyBag = new OneWireBag();
                        emptyBag.DeviceID = device.ID;
                        emptyBag.DeviceDefinitionID = definition.ID;
                        emptyBag.VariableName = oneWireVariableName;
                        emptyBag.OneWireID = String.Empty;
                        oneWireBag = emptyBag;
                    }

                    allSupportedOneWireBags.Add(oneWireBag);
                }
                // Ordered by variable name, ignoring case, rather than by the definition's order.
                allSupportedOneWireBags.Sort(delegate(OneWireBag a, OneWireBag b) { return String.Compare(a.VariableName, b.VariableName, StringComparison.InvariantCultureIgnoreCase); });
                this.OneWireVariables = allSupportedOneWireBags;

                // Defaults to the localized "GPS Distance" label. The first mapper entry whose
                // output field is named OdometerAcc or Odometer replaces it: for entries [Speed,
                // Odometer, OdometerAcc] the result is "Odometer".
                this.Odometer = Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["VehicleTracker"].Client["GPS Distance"];
                foreach (MessageFieldDictionaryEntry mfdEntry in mapper.FieldEntries)
                {
                    if (mfdEntry.OutMessageField.Name == "OdometerAcc" || mfdEntry.OutMessageField.Name == "Odometer")
                    {
                        this.Odometer = mfdEntry.OutMessageField.Name;
                        break;
                    }
                }
            }

            public int ID { get; private set; }
            public string TypeName { get; private set; }
            public int MapperID { get; private set; }
            public string MapperName { get; private set; }
            public string IMEI { get; private set; }
            public string DeviceIdentifierLabel { get; private set; }
            public string PhoneNumber { get; private set; }
            public List<string> Commands { get; private set; }
            public IList<MessageFieldDictionaryEntry> FieldEntries { get; private set; }
            public string TripDefinition { get; private set; }
            public string ExtendedIdle { get; private set; }
            public int MinimumIdleTime { get; private set; }
            public string TrackFilterSettingsName { get; private set; }
            public List<OneWireBag> OneWireVariables { get; private set; }
            public string Odometer { get; private set; }
        }

        /// <summary>
        /// Items whose DataItem is not a DeviceElement are skipped, such as header and footer items
        /// whose DataItem is null. Each nested repeater is bound only if the item template contains
        /// it.
        /// </summary>
        protected void DeviceRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            DeviceElement de = e.Item.DataItem as DeviceElement;
            if (de != null)
            {
                Repeater fieldRepeater = e.Item.FindControl("fieldRepeater") as Repeater;
                if (fieldRepeater != null)
                {
                    fieldRepeater.DataSource = de.FieldEntries;
                    fieldRepeater.DataBind();
                }

                Repeater cmdRepeater = e.Item.FindControl("commandRepeater") as Repeater;
                if (cmdRepeater != null)
                {
                    cmdRepeater.DataSource = de.Commands;
                    cmdRepeater.DataBind();
                }

                Repeater oneWireMappingsRepeater = e.Item.FindControl("oneWireMappingsRepeater") as Repeater;
                if (oneWireMappingsRepeater != null)
                {
                    oneWireMappingsRepeater.DataSource = de.OneWireVariables;
                    // Visible is only ever set to true here, so a device with no one-wire
                    // variables keeps whatever visibility the markup gives the repeater.
                    if (de.OneWireVariables.Count > 0)
                        oneWireMappingsRepeater.Visible = true;
                    oneWireMappingsRepeater.DataBind();
                }
            }
        }

        /// <summary>
        /// The mapper name is HTML-encoded in both branches. It becomes a link that opens the
        /// mapper form only when the current session holds _EditDeviceMapper; MapperID is an int
        /// and is concatenated directly into the script call.
        /// </summary>
        protected string MapperLink(DeviceElement de)
        {
            if (WebContext.Session.CheckApplicationPrivilege("_EditDeviceMapper"))
                return "<a href='JavaScript:Privitix.DeviceMapperForm.open(" + de.MapperID + ")'>" + HttpUtility.HtmlEncode(de.MapperName) + "</a>";
            else
                return HttpUtility.HtmlEncode(de.MapperName);
        }

        /// <summary>
        /// Returns a label cell and a value cell, or an empty string when value is null or empty,
        /// so unset data produces no cells. The value is HTML-encoded and langKey is placed inside
        /// a span marked data-lang.
        /// </summary>
        protected string WriteOptionalData(string langKey, string value)
        {
            if (String.IsNullOrEmpty(value))
                return "";

            return "<td class=\"bold\"><span data-lang>" + langKey + "</span>:</td><td>" + HttpUtility.HtmlEncode(value) + "</td>";
        }

        /// <summary>
        /// Null until RightExecuteCommandAll is first read; after that it holds the cached result.
        /// </summary>
        private bool? m_bRightExecuteCommandAll;
        /// <summary>
        /// Checks _ExecuteCommandAll against Session.CurrentSession on first read and returns the
        /// cached answer for the rest of this instance's life.
        /// </summary>
        protected bool RightExecuteCommandAll
        {
            get
            {
                if (!m_bRightExecuteCommandAll.HasValue)
                {
                    m_bRightExecuteCommandAll = (Privitix.Directory.Session.CurrentSession.CheckApplicationPrivilege("_ExecuteCommandAll"));
                }
                return m_bRightExecuteCommandAll.Value;
            }
        }

        private bool? m_bRightExecuteSpecialCommandAll;
        /// <summary>
        /// Same lazy caching as RightExecuteCommandAll, for the _ExecuteSpecialCommandAll privilege
        /// that gates commands marked Special.
        /// </summary>
        protected bool RightExecuteSpecialCommandAll
        {
            get
            {
                if (!m_bRightExecuteSpecialCommandAll.HasValue)
                {
                    m_bRightExecuteSpecialCommandAll = (Privitix.Directory.Session.CurrentSession.CheckApplicationPrivilege("_ExecuteSpecialCommandAll"));
                }
                return m_bRightExecuteSpecialCommandAll.Value;
            }
        }
    }
}
