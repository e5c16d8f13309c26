/*
 * Defines the installable VehicleTracker application: its name, description, application type and
 * an empty dependency list, plus the work done on install and upgrade. Install and Upgrade both
 * let the base class run first. Install always walks every stored script plugin and has it update
 * its template, while Upgrade does so only from 3.0.0.2669 or older. SetupPrivileges saves the
 * application's privileges under the application type's full name, in blocks guarded by version
 * thresholds in non-decreasing order, so every block whose threshold is at or above the old
 * version runs, oldest first. Both the plugin walk and the privilege setup log any exception
 * instead of passing it on.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Directory.Security;
using NLog;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Web.UI.Workspace;
using Privitix.Web.Script.Plugin;
using Privitix.Map;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Templating;

namespace WelmeRel.VehicleTracker
{
    /// <summary>
    /// The Serialize attribute here and on Name and Description marks them for the Privitix
    /// serializer, and Loadable with Installable set lets the loader treat this definition as
    /// something to install or upgrade.
    /// </summary>
    [Serialize()]
    [Loadable(Installable = true)]
    public class VehicleTrackerApplicationDefinition : WelmeRel.Online.Directory.ApplicationDefinition
    {
        /// <summary>
        /// One static logger shared by all instances. It records the start and end of the template
        /// walk and any exception caught there or in SetupPrivileges.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name and Description are getter-only constants. Each call returns the same literal, so
        /// nothing set on an instance can change them.
        /// </summary>
        [Serialize()]
        public override string Name
        {
            get { return "VehicleTracker"; }
        }

        [Serialize()]
        public override string Description
        {
            get { return "GPS tracking, telematics and fleet management"; }
        }

        /// <summary>
        /// The type returned here feeds SetupPrivileges, which uses its FullName as the key for
        /// every privilege it saves. Renaming or moving VehicleTrackerApplication changes that key.
        /// </summary>
        public override Type ApplicationType
        {
            get { return typeof(VehicleTrackerApplication); }
        }

        /// <summary>
        /// The base install runs to completion before the template walk, so the walk sees whatever
        /// the base install left behind. The walk's own failures are swallowed inside
        /// m_UpdateTemplates, but an exception from base.Install still leaves this method before
        /// the walk.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);
            m_UpdateTemplates();
        }

        /// <summary>
        /// Upgrade repeats the template walk only for installs coming from 3.0.0.2669 or older,
        /// after the base upgrade has finished.
        /// </summary>
        public override void Upgrade(LoadableType typeInfo)
        {
            base.Upgrade(typeInfo);

            if (new Version(typeInfo.OldVersion) <= new Version("3.0.0.2669"))
            {
                m_UpdateTemplates();
            }
        }

        /// <summary>
        /// Reloads each stored script plugin by ID and asks it to update its template. A single try
        /// surrounds the whole loop, so the first plugin that throws ends the walk for all
        /// remaining plugins. The exception is logged and not rethrown, so Install and Upgrade
        /// return normally either way.
        /// </summary>
        private void m_UpdateTemplates()
        {
            // The begin and end messages bracket the try, so both are written even when the walk
            // fails part way.
            m_nlog.Info("Begin update template GUIDs for old objects");

            try
            {
                // A new PluginManager is made on each call. GetPlugins supplies the bags whose IDs
                // drive the loop.
                PluginManager pluginManager = new PluginManager();
                foreach (ScriptPluginBag scriptPluginBagItem in pluginManager.GetPlugins())
                {
                    // A fresh writer is created per plugin and loaded by the bag's ID before
                    // UpdateTemplate. Each update therefore acts on the record just read, not on
                    // the bag object returned by GetPlugins.
                    ScriptPluginWriter scriptPluginWriter = new ScriptPluginWriter();
                    scriptPluginWriter.LoadByID(scriptPluginBagItem.ID);
                    scriptPluginWriter.UpdateTemplate();
                }
            }
            catch (Exception ex)
            {
                // Logs the exception together with its stack, then falls through to the end
                // message.
                m_nlog.ErrorException("Error updating template GUIDs for old objects", ex);
            }

            m_nlog.Info("End update template GUIDs for old objects");
        }

        /// <summary>
        /// Returns a new empty list on every read, so a caller that adds to it changes nothing seen
        /// by later reads.
        /// </summary>
        public override List<Type> Dependencies
        {
            get { return new List<Type>(); }
        }


        /// <summary>
        /// Saves privileges in version-gated blocks that all share one PrivilegeManager and the
        /// application type's full name. Every block whose threshold is at or above oldVersion
        /// runs, top to bottom. From 4.0.0.3000, only the blocks from 4.0.0.3022 onward run. From
        /// 3.0.0.2669 or below, every block runs. Several later blocks save a name and GUID again
        /// with different arguments, so on a long upgrade the last matching block is the final Save
        /// for that privilege. Any exception skips all remaining saves, is logged, and is not
        /// passed to the caller.
        /// </summary>
        protected override void SetupPrivileges(Version oldVersion, Version newVersion)
        {
            // Computed once and passed to every Save, so all privileges here are stored under the
            // same application key.
            string appType = ApplicationType.FullName;
            
            try
            {
                // One manager instance serves every Save and the GetPrivilege lookup in the
                // 4.0.0.4881 block.
                PrivilegeManager pm = new PrivilegeManager();

                // The base privilege set. Each Save pairs a Privilege with the application key and
                // a fixed GUID, and later blocks reuse these GUIDs when they redefine a privilege.
                // Arguments after the name are the description (null allowed), the group label and
                // a bool. Some calls add a role-name array, a reader type and a PrivilegeKind.
                if (oldVersion <= new Version("3.0.0.2669"))
                {
                    pm.Save(new Privilege("_WebLogin", null, "Login", true), appType, new Guid("{DF940521-76F3-4279-BB44-92EAC37BBB97}"));
                    pm.Save(new Privilege("_DeviceLogin", null, "Login", true), appType, new Guid("{572004A1-A6F9-4f32-ACD2-8FB64ABBE6D3}"));
                    // _ReadViews carries ViewReader as its reader type, while the matching
                    // _EditViews below has none.
                    pm.Save(new Privilege("_ReadViews", "Allow read operations to \"Views\"", "Views", true, typeof(ViewReader)), appType, new Guid("{694B6C15-8F71-415f-ADAD-B32FDB7DCB14}"));
                    pm.Save(new Privilege("_EditViews", "Allow write operations to \"Views\"", "Views", true), appType, new Guid("{EDFE3459-7FE4-49dc-8C25-460433EB7B9A}"));
                    pm.Save(new Privilege("_ReadTrackAll", null, "Tracks", true), appType, new Guid("{6BA23802-0AA5-4182-8C76-FE70CD021DFB}"));
                    pm.Save(new Privilege("_EditGeofence", null, "Geofences", true), appType, new Guid("{8F4A341A-61DA-4923-AF04-6CFB396ED1AB}"));
                    // This run of entries uses the "Core" group with false. _EditTrackAll and
                    // _EditGateEvent later move out of it by re-saving under the same GUIDs.
                    pm.Save(new Privilege("_ReadUsers", null, "Core", false), appType, new Guid("{95B880B7-D48C-4733-9ED3-C18D3E29814C}"));
                    pm.Save(new Privilege("_ReadGateMessageAll", null, "Core", false), appType, new Guid("{BA13872F-6DF7-49c0-884B-88130A1616E7}"));
                    pm.Save(new Privilege("_ReadTrackRecorderAll", null, "Core", false), appType, new Guid("{D90F2009-527D-4420-A375-5FC6C786CFD7}"));
                    pm.Save(new Privilege("_ReadDeviceAll", null, "Core", false), appType, new Guid("{3C333490-5CCB-402d-8F86-4821F94A30C7}"));
                    pm.Save(new Privilege("_ReadDeviceMapper", null, "Core", false), appType, new Guid("{82E5085E-6CCD-46ea-8D5B-83A0F3BA4A87}"));
                    pm.Save(new Privilege("_ReadGateEvent", null, "Core", false), appType, new Guid("{8A1C1D08-982A-4324-B8F8-573B527D12C9}"));
                    pm.Save(new Privilege("_EditGateEvent", null, "Core", false), appType, new Guid("{FF9196FA-AAE6-4d1d-A166-4C972E894B67}"));
                    pm.Save(new Privilege("_ReadSmsProxy", null, "Core", false), appType, new Guid("{C27538B8-A091-46ca-A55F-DF0718FB544B}"));
                    pm.Save(new Privilege("_ReadMaps", null, "Core", false), appType, new Guid("{6EAAFB7A-8835-457f-A470-6D48EBF5A22F}"));
                    pm.Save(new Privilege("_ReadGeofence", null, "Core", false), appType, new Guid("{BE77F322-2E4F-4e2a-AAB8-CFDC66B52D25}"));
                    pm.Save(new Privilege("_ReadUserSettingOwner", null, "Core", false), appType, new Guid("{80A83BF8-C229-4223-A7F8-041ADD2379C2}"));
                    pm.Save(new Privilege("_EditUserSettingOwner", null, "Core", false), appType, new Guid("{C7D04767-DAEE-44bf-80AD-C7DF04501DA7}"));
                    pm.Save(new Privilege("_ReadApplicationSetting", null, "Core", false), appType, new Guid("{240C4FB3-E309-48c7-B838-844B3F1161F7}"));
                    pm.Save(new Privilege("_ReadSiteSetting", null, "Core", false), appType, new Guid("{8EA8CCC5-1A73-4b26-A826-C99DD90CED88}"));
                    pm.Save(new Privilege("_Export", null, "Core", false), appType, new Guid("{F076C2F5-69D7-46fd-8041-55F4CBB1DCA4}"));
                    pm.Save(new Privilege("_ReadGroupMember", null, "Core", false), appType, new Guid("{9FD39B70-7F55-4daf-B516-255456DF3F7D}"));
                    // The first Save in this block that passes a reader type without a role array.
                    pm.Save(new Privilege("_UseSharedWorkspace", "Allow using public workspaces.", "Workspaces", true, typeof(WorkspaceReader)), appType, new Guid("{29E1B34C-18A5-4daa-A7C2-5DF098312CE0}"));
                    pm.Save(new Privilege("_EditSharedWorkspace", null, "Workspaces", true), appType, new Guid("{22E0B4E7-1E55-4609-A6D9-E961E9D308CB}"));
                    pm.Save(new Privilege("_EditPrivateWorkspace", null, "Workspaces", true), appType, new Guid("{CBFBB964-3E83-44d8-9BD0-585F4F44FC2D}"));
                    pm.Save(new Privilege("_ExecuteCommandAll", null, "Commands", false), appType, new Guid("{44079173-1F23-48ea-942E-B40E94CCCB0F}"));
                    pm.Save(new Privilege("_ResetCommandQueue", null, "Commands", false), appType, new Guid("{B19A5203-8D27-4ed3-9442-9DFEC1772804}"));
                    pm.Save(new Privilege("_ExecuteSpecialCommandAll", null, "Commands", false), appType, new Guid("{2C7130E9-90E8-4edf-A229-F61D5A17F204}"));
                    pm.Save(new Privilege("_EditDeviceMapper", null, "Admin", true), appType, new Guid("{085357AF-BDD4-4519-BFB1-80AFEBCAA2AE}"));
                    pm.Save(new Privilege("_EditEventRule", null, "Admin", true), appType, new Guid("{BF8C6469-11B6-41a3-BC55-01594A4BE7AE}"));
                    pm.Save(new Privilege("_EditTags", null, "Admin", true), appType, new Guid("{50B6D368-76FE-42f2-A31A-A1284AB51941}"));
                    pm.Save(new Privilege("_EditApplicationPrivileges", null, "Admin", true), appType, new Guid("{D53C8A33-2E29-4a64-AF47-979A891B81F1}"));
                    pm.Save(new Privilege("_EditTrackAll", null, "Core", false), appType, new Guid("{A163A463-35B8-49c2-B76F-865E6A5215B4}"));
                    pm.Save(new Privilege("_EditGateMessageAll", null, "Core", false), appType, new Guid("{390D26CA-421E-4841-8C8A-02FAAA72056B}"));
                    pm.Save(new Privilege("_EditTrackRecorderAll", null, "Core", false), appType, new Guid("{F2890024-4ABD-4c21-A036-5F55DCE61C5E}"));
                    pm.Save(new Privilege("_EditDeviceAll", null, "Core", false), appType, new Guid("{ADFC44DB-C23B-43db-95DD-CEA84751E212}"));
                    pm.Save(new Privilege("_ReadUserSettingAll", null, "Core", false), appType, new Guid("{6AA82823-99CC-40a5-8A06-A8ADA65B3D58}"));
                    pm.Save(new Privilege("_EditUserSettingAll", null, "Core", false), appType, new Guid("{A87AF281-B3C3-4cd8-BC21-44A9DDA5D630}"));
                    pm.Save(new Privilege("_EditApplicationSetting", null, "Core", false), appType, new Guid("{AB25C224-2294-4c50-937C-D7F4AE20BAEB}"));
                    pm.Save(new Privilege("_ReadGroupAll", null, "Core", false), appType, new Guid("{542181AD-A25E-4dc8-AE7F-8A97FFACACC7}"));
                    pm.Save(new Privilege("_SetApplicationTimeZone", null, "Core", false), appType, new Guid("{A69F78B6-AC13-4018-A136-7DC0ACE52629}"));
                    // The map and plugin privileges are the first in the base set to take explicit
                    // roles, a reader type and PrivilegeKind.Allow together.
                    pm.Save(new Privilege("_UseMapPlugin", "Map plugins", "Maps", true, new string[] { "_Administrator", "_Operator" }, typeof(MapPluginReader), PrivilegeKind.Allow), appType, new Guid("{F60A1767-A7F5-485b-93A2-011D222E69EC}"));
                    pm.Save(new Privilege("_UseMapCustom", "Custom maps", "Maps", true, new string[] { "_Administrator", "_Operator" }, typeof(MapLibReader), PrivilegeKind.Allow), appType, new Guid("{5A25C206-F820-4d05-B873-D6ABF0232BC8}"));
                    pm.Save(new Privilege("_UsePlugin", "Plugins", "Plugins", false, new string[] { "_Administrator", "_Operator" }, typeof(ScriptPluginReader), PrivilegeKind.Allow), appType, new Guid("{CEFFA85D-0F2B-42b4-97B6-12861B0684F9}"));
                    pm.Save(new Privilege("_Terminal", null, "Plugins", false), appType, new Guid("{A2CB1B3F-DE0F-4482-BBF5-7C7744AE9B3B}"));
                    // Uses the constructor form with a role array but no reader type, so only
                    // _Administrator is listed.
                    pm.Save(new Privilege("_EditDialogs", "Edit dialogs", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{599BA69B-F8C5-4ec1-9204-68C8DF8A4BEB}"));
                
                }
                if (oldVersion <= new Version("3.0.0.2854"))
                {
                    // _EditUsers takes RoleTagReader as its reader type. _UseTrackExport is first
                    // saved here without roles, then limited to _Administrator in 4.0.0.421.
                    pm.Save(new Privilege("_EditUsers", null, "Admin", true, new string[] { "_Administrator" }, typeof(RoleTagReader)), appType, new Guid("{226918E3-33F5-4e6a-9AFF-584A8ABF4B3D}"));
                    pm.Save(new Privilege("_UseTrackExport", null, "Reports and Export", true), appType, new Guid("{0E8676C3-E4FB-4f7c-9067-C02243EB65F6}"));
                }
                if (oldVersion <= new Version("3.0.0.3019"))
                {
                    pm.Save(new Privilege("_UseReports", null, "Reports and Export", false, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{0703B61D-D38C-463d-A8A5-C524132ECDEF}"));
                }


                if (oldVersion <= new Version("3.0.0.3139"))
                {
                    // Re-saves the base _EditTrackAll with the same GUID, changing its group from
                    // "Core" to "Tracks" and its bool to true.
                    pm.Save(new Privilege("_EditTrackAll", null, "Tracks", true), appType, new Guid("{A163A463-35B8-49c2-B76F-865E6A5215B4}"));
                }
                if (oldVersion <= new Version("3.0.0.3333"))
                {
                    // Four "User Settings" privileges, each listing both _Administrator and
                    // _Operator.
                    pm.Save(new Privilege("_ChangePassword", "Change your password", "User Settings", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{46D62623-D245-461e-AB8E-AD2928855D5C}"));
                    pm.Save(new Privilege("_ChangeTrackVisualization", "Change the way tracks are presented", "User Settings", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{88A0D9A4-B72F-4fa0-ABAB-4685FF2A2F81}"));                
                    pm.Save(new Privilege("_ChangeLocalization", "Change your units and language", "User Settings", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{AEE7EC83-3BE8-467b-8E18-D58856825BF1}"));                
                    pm.Save(new Privilege("_ChangeAppearance", "Change the look and feel", "User Settings", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{F33C2806-279C-400e-96DB-D8A541EFD505}"));                
                }
                if (oldVersion <= new Version("3.0.0.3410"))
                {
                    // Re-saves _EditGateEvent under its base GUID with a description and the
                    // "Admin" group.
                    pm.Save(new Privilege("_EditGateEvent", "Allow closing of alarms", "Admin", true), appType, new Guid("{FF9196FA-AAE6-4d1d-A166-4C972E894B67}"));
                }
                if (oldVersion <= new Version("3.0.0.3498"))
                {
                    // Same names, groups and GUIDs as the base Commands entries, with the bool
                    // switched to true.
                    pm.Save(new Privilege("_ExecuteCommandAll", null, "Commands", true), appType, new Guid("{44079173-1F23-48ea-942E-B40E94CCCB0F}"));
                    pm.Save(new Privilege("_ResetCommandQueue", null, "Commands", true), appType, new Guid("{B19A5203-8D27-4ed3-9442-9DFEC1772804}"));
                    pm.Save(new Privilege("_ExecuteSpecialCommandAll", null, "Commands", true), appType, new Guid("{2C7130E9-90E8-4edf-A229-F61D5A17F204}"));
                }
                if (oldVersion <= new Version("3.0.0.3537"))
                {
                    pm.Save(new Privilege("_LiveAddress", "Allow live address updating", "Geocoding", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{5AFAADFF-4C85-4476-B95F-79453DB9779D}"));
                }
                if (oldVersion <= new Version("3.1.0.3600"))
                {
                    // From this block on, thresholds move to 3.1.0.x. Version comparison orders
                    // 3.1.0.3600 after every 3.0.0.x value whatever the last component.
                    pm.Save(new Privilege("_ReadData", "Data level access control", "Admin", true, new string[] { "_Administrator", "_Operator" }, typeof(UserTagReader), PrivilegeKind.Allow), appType, new Guid("{7F63D0BC-964B-4AB3-9E8C-DEDDB2D48CCC}"));
                    pm.Save(new Privilege("_EditUserTemplates", "Edit user templates", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{89B77B72-922F-40DC-BE0E-46BA35526005}"));
                }
                if (oldVersion <= new Version("3.1.0.3855"))
                {
                    pm.Save(new Privilege("_ReadUserOverview", "Read Overview page", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{255DD8C8-ED6B-4CB7-BD96-2C506886CA17}"));
                }
                if (oldVersion <= new Version("3.1.0.4017"))
                {
                    // Passes a trailing true after PrivilegeKind.Allow, a form also used by
                    // _ExecuteCommandsInTag and _ReadGeofencesInTag. Only the _Unit role is
                    // listed.
                    pm.Save(new Privilege("_UseRoleBasedEventRule", "Apply event rules to role members", "Events", true, new string[] { "_Unit" }, typeof(WelmeRel.Online.Event.EventExpressionEvaluatorReader), PrivilegeKind.Allow, true), appType, new Guid("{431C7BE5-DD2C-46DC-AF8E-8B9D10936048}"));
                }
                if (oldVersion <= new Version("3.1.0.4035"))
                {
                    pm.Save(new Privilege("_AnonymousLogin", null, "Login", true), appType, new Guid("{BE4F2866-30EF-481D-91AF-B7CC6BFAFB09}"));
                }
                if (oldVersion <= new Version("3.1.0.4606"))
                {
                    pm.Save(new Privilege("_EditAccumulatorType", "Edit accumulator types", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{F0B52D46-6DDA-4FE5-840B-A5758C922E90}"));
                }
                if (oldVersion <= new Version("3.1.0.4687"))
                {
                    pm.Save(new Privilege("_EditSessions", "View session", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{B6A15636-BCCF-45AB-832A-CD5CA380C2E2}"));
                }
                if (oldVersion <= new Version("3.1.0.5089"))
                {
                    pm.Save(new Privilege("_ImportGeofence", "Allow importing geofences from third party data sources.", "Geofences", true, new string[] { "_Administrator" }), appType, new Guid("{3CAA1C2C-4955-4572-8188-CAED7B5CBD0C}"));
                }
                if (oldVersion <= new Version("3.1.0.5249"))
                {
                    pm.Save(new Privilege("_ReadMessageFields", "Read message fields", "Admin", true, new string[] { "_Administrator", "_Operator" }, typeof(MessageFieldReader)), appType, new Guid("{B1ECD50D-27B2-4F66-9138-ADD6835F4AE6}"));
                    pm.Save(new Privilege("_EditDeviceMapperScript", "Allow device mapper script editing", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{FA602088-EE5F-4DFF-9298-1720B37E813C}"));
                }
                if (oldVersion <= new Version("4.0.0.28"))
                {
                    // _ReadEventRule gives a reader type with no PrivilegeKind, while
                    // _ReadEventHistory has roles only.
                    pm.Save(new Privilege("_ReadEventRule", "View events from rule", "Events", true, new string[] { "_Administrator", "_Operator" }, typeof(WelmeRel.Online.Event.EventExpressionEvaluatorBORepresentationReader)), appType, new Guid("{BE4AFCF2-1842-43BB-AAEE-94B2E2F24CC5}"));
                    pm.Save(new Privilege("_ReadEventHistory", null, "Events", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{DCB4F8BA-B08E-4EBE-B585-D37CE405CE12}"));
                }
                if (oldVersion <= new Version("4.0.0.170"))
                {
                    pm.Save(new Privilege("_CreateLanguage", "Indicates that a user can create new local languages.", "Localization", true, new string[] { "_Administrator" }), appType, new Guid("{610195EF-2BDF-423B-8450-B2567F51C73A}"));
                    pm.Save(new Privilege("_DeleteLanguage", "Indicates that a user can delete local languages.", "Localization", true, new string[] { "_Administrator" }), appType, new Guid("{CC42C542-B85B-4849-9ED9-FCBCBA553382}"));
                    // _EditLanguage and _UseLanguage share LanguageReader and PrivilegeKind.Allow
                    // but list different roles. Only _UseLanguage includes _Operator.
                    pm.Save(new Privilege("_EditLanguage", "Indicates that a user can edit local languages.", "Localization", true, new string[] { "_Administrator" }, typeof(Privitix.Localization.LanguageReader), PrivilegeKind.Allow), appType, new Guid("{6DAC0ED4-8BF5-4679-B60E-24A333D52FF1}"));
                    pm.Save(new Privilege("_UseLanguage", "Indicates that a user can use a language.", "Localization", true, new string[] { "_Administrator", "_Operator" }, typeof(Privitix.Localization.LanguageReader), PrivilegeKind.Allow), appType, new Guid("{A2D651BA-E185-4A3D-9D0A-4F505696CEB8}"));
                }
                if (oldVersion <= new Version("4.0.0.172"))
                {
                    pm.Save(new Privilege("_EditScriptExpression", "Allow event rule ScriptExpression editing", "Events", true, new string[] { "_Administrator" }), appType, new Guid("{9F163994-86E4-4848-AEE0-BC73B7683211}"));
                }
                if (oldVersion <= new Version("4.0.0.373"))
                {
                    pm.Save(new Privilege("_UseTrackGraph", "Allows to graph track points", "Tracks", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{DDA05AC9-A983-4759-B3F0-518F32A9C4E8}"));
                }
                if (oldVersion <= new Version("4.0.0.384"))
                {
                    pm.Save(new Privilege("_EditUsername", "Allow user to change username", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{12F4B511-05AB-48AA-9DE9-655755BE5C72}"));
                }
                // Re-saves 19 earlier privileges with their original GUIDs to attach role lists.
                // Names, groups and descriptions follow the latest earlier definition, for example
                // _EditGateEvent keeps "Admin" and its alarm description.
                if (oldVersion <= new Version("4.0.0.421"))
                {
                    // These three arrays are shared: the same instance is passed to every
                    // Privilege below that uses it.
                    string[] unitOnly = new string[] { "_Unit" };
                    string[] admins = new string[] { "_Administrator" };
                    string[] opAndAdmin = new string[] { "_Administrator", "_Operator" };

                    pm.Save(new Privilege("_DeviceLogin", null, "Login", true, unitOnly), appType, new Guid("{572004A1-A6F9-4f32-ACD2-8FB64ABBE6D3}"));
                    pm.Save(new Privilege("_WebLogin", null, "Login", true, opAndAdmin), appType, new Guid("{DF940521-76F3-4279-BB44-92EAC37BBB97}"));
                    pm.Save(new Privilege("_ExecuteCommandAll", null, "Commands", true, opAndAdmin), appType, new Guid("{44079173-1F23-48ea-942E-B40E94CCCB0F}"));
                    pm.Save(new Privilege("_ResetCommandQueue", null, "Commands", true, admins), appType, new Guid("{B19A5203-8D27-4ed3-9442-9DFEC1772804}"));
                    pm.Save(new Privilege("_ExecuteSpecialCommandAll", null, "Commands", true, opAndAdmin), appType, new Guid("{2C7130E9-90E8-4edf-A229-F61D5A17F204}"));
                    pm.Save(new Privilege("_EditViews", "Allow write operations to \"Views\"", "Views", true, admins), appType, new Guid("{EDFE3459-7FE4-49dc-8C25-460433EB7B9A}"));
                    pm.Save(new Privilege("_ReadTrackAll", null, "Tracks", true, opAndAdmin), appType, new Guid("{6BA23802-0AA5-4182-8C76-FE70CD021DFB}"));
                    pm.Save(new Privilege("_EditGeofence", null, "Geofences", true, admins), appType, new Guid("{8F4A341A-61DA-4923-AF04-6CFB396ED1AB}"));
                    pm.Save(new Privilege("_EditGateEvent", "Allow closing of alarms", "Admin", true, opAndAdmin), appType, new Guid("{FF9196FA-AAE6-4d1d-A166-4C972E894B67}"));
                    pm.Save(new Privilege("_UseSharedWorkspace", "Allow using public workspaces.", "Workspaces", true, opAndAdmin, typeof(WorkspaceReader)), appType, new Guid("{29E1B34C-18A5-4daa-A7C2-5DF098312CE0}"));
                    pm.Save(new Privilege("_EditSharedWorkspace", null, "Workspaces", true, admins), appType, new Guid("{22E0B4E7-1E55-4609-A6D9-E961E9D308CB}"));
                    pm.Save(new Privilege("_EditPrivateWorkspace", null, "Workspaces", true, opAndAdmin), appType, new Guid("{CBFBB964-3E83-44d8-9BD0-585F4F44FC2D}"));
                    pm.Save(new Privilege("_EditDeviceMapper", null, "Admin", true, admins), appType, new Guid("{085357AF-BDD4-4519-BFB1-80AFEBCAA2AE}"));
                    pm.Save(new Privilege("_EditEventRule", null, "Admin", true, admins), appType, new Guid("{BF8C6469-11B6-41a3-BC55-01594A4BE7AE}"));
                    pm.Save(new Privilege("_EditTags", null, "Admin", true, admins), appType, new Guid("{50B6D368-76FE-42f2-A31A-A1284AB51941}"));
                    pm.Save(new Privilege("_EditApplicationPrivileges", null, "Admin", true, admins), appType, new Guid("{D53C8A33-2E29-4a64-AF47-979A891B81F1}"));
                    pm.Save(new Privilege("_EditTrackAll", null, "Tracks", true, admins), appType, new Guid("{A163A463-35B8-49c2-B76F-865E6A5215B4}"));
                    pm.Save(new Privilege("_UseTrackExport", null, "Reports and Export", true, admins), appType, new Guid("{0E8676C3-E4FB-4f7c-9067-C02243EB65F6}"));
                    // _ReadViews keeps its ViewReader reader type, now with both roles.
                    pm.Save(new Privilege("_ReadViews", "Allow read operations to \"Views\"", "Views", true, opAndAdmin, typeof(ViewReader)), appType, new Guid("{694B6C15-8F71-415f-ADAD-B32FDB7DCB14}"));
                }
                if (oldVersion <= new Version("4.0.0.545"))
                {
                    pm.Save(new Privilege("_BatchImportUsers", "Allow user to Import users", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{192A41A4-4D9A-457E-A086-BCA1E9E81E3A}"));                
                }
                if (oldVersion <= new Version("4.0.0.822"))
                {
                    // _UseSingleLogin is listed for _Administrator only.
                    pm.Save(new Privilege("_UseSingleLogin", "Allow only one active session per user", "Login", true, new string[] { "_Administrator" }), appType, new Guid("{303CA934-D0BD-4C47-B05C-6161BA6ECB5A}"));
                }
                if (oldVersion <= new Version("4.0.0.905"))
                {
                    pm.Save(new Privilege("_EditUserAccessMask", "Allow user to edit an access mask for edit user form", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{66CEC98E-DFB7-4087-8A25-4A18A28944B8}"));
                    pm.Save(new Privilege("_DeleteUser", "Allow deleting a user", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{02944BC6-F0A2-4C83-9DDB-93B0D5E4E357}"));
                    pm.Save(new Privilege("_CreateUser", "Allow creating a user", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{E3EB3DD8-0275-47A2-ACE2-BDF13D956CFE}"));
                    // Supplies a reader type and PrivilegeKind.Allow with no role array, a
                    // constructor form not used elsewhere in this method.
                    pm.Save(new Privilege("_UseUserAccessMask", "Enable access mask when editing a user in edit user form", "Admin", true, typeof(UserTemplateAccessMaskReader), PrivilegeKind.Allow), appType, new Guid("{E614996F-4EE5-406C-A7D1-A9C499B9B509}"));
                }
                if (oldVersion <= new Version("4.0.0.1154"))
                {
                    pm.Save(new Privilege("_EditRouteGeofence", "Allow creating and modifying route geofences.", "Geofences", true, new string[] { "_Administrator" }), appType, new Guid("{63F4093C-73CE-4774-AC80-6A39480E4CA2}"));
                
                }
                if (oldVersion <= new Version("4.0.0.1200"))
                {
                    pm.Save(new Privilege("_EditScriptNotifier", "Allow ScriptNotifier editing", "Events", true, new string[] { "_Administrator" }), appType, new Guid("{0AFE957E-D48C-4480-ACE7-56CE281C8CC3}"));
                }
                if (oldVersion <= new Version("4.0.0.1306"))
                {
                    // Its GUID is reused in the 4.0.0.3330 block, which renames its description to
                    // mark it deprecated and clears its roles.
                    pm.Save(new Privilege("_EditClickScriptGeofence", "Allow editing Geofence click scripts", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{738B5B1B-3947-46BA-BE57-72305B48074D}"));
                }
                if (oldVersion <= new Version("4.0.0.1733"))
                {
                    pm.Save(new Privilege("_EditWebServiceScript", "Allow editing Service scripts", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{E129C1AD-B859-4851-8E6D-86227E010CAC}"));
                    // Grouped under "Login" beside the other login privileges, limited to
                    // _Administrator.
                    pm.Save(new Privilege("_WebServiceScriptLogin", "Allow login for Service scripts", "Login", true, new string[] { "_Administrator" }), appType, new Guid("{AABAC4DA-53D3-4752-838C-B93DD1B224A1}"));
                
                }
                if (oldVersion <= new Version("4.0.0.1854"))
                {
                    // From here the blocks add new privileges only, apart from the GUID reuse
                    // noted where it occurs.
                    pm.Save(new Privilege("_DeleteSharedWorkspace", "Allow deleting shared workspaces", "Workspaces", true, new string[] { "_Administrator" }), appType, new Guid("{DF95C485-17A5-40A8-99CB-2B49BA78E96B}"));
                }
                if (oldVersion <= new Version("4.0.0.1908"))
                {
                    // Four "Notes" privileges. Category creation and deletion are for
                    // _Administrator only, and reading and writing notes are for both roles.
                    // _DeleteNotes follows in a later block.
                    pm.Save(new Privilege("_CreateNoteCategories", "Allows creating new Note Categories", "Notes", true, new string[] { "_Administrator" }), appType, new Guid("{DB764B14-5905-4B38-8208-5A8ADE54877B}"));
                    pm.Save(new Privilege("_DeleteNoteCategories", "Allows deleting Note Categories", "Notes", true, new string[] { "_Administrator" }), appType, new Guid("{97C27433-8BE3-4D09-8C73-AFBD5E1791EB}"));
                    pm.Save(new Privilege("_ReadNotes", "Indicates a user can read/view notes in a category", "Notes", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{65117A19-DE2C-4422-B352-FA2CFC879435}"));
                    pm.Save(new Privilege("_WriteNotes", "Indicates that a user write notes in a category", "Notes", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{885F62F4-A109-4213-96AC-5E16EE9FCFC8}"));
                }
                if (oldVersion <= new Version("4.0.0.2145"))
                {
                    pm.Save(new Privilege("_DeleteNotes", "Allows deleting Notes", "Notes", true, new string[] { "_Administrator" }), appType, new Guid("{132DDBE9-6D2C-4A37-A5A9-22669F169046}"));
                }
                if (oldVersion <= new Version("4.0.0.2570"))
                {
                    // All four "Links" privileges list only _Administrator, including _ViewLinks.
                    pm.Save(new Privilege("_EditLinkScript", "Allow adding, editing and removing link scripts", "Links", true, new string[] { "_Administrator" }), appType, new Guid("{6F3B3A89-EBB1-4778-AC18-43F567952F02}"));
                    pm.Save(new Privilege("_EditLinkNamespace", "Allow editing Link Namespaces", "Links", true, new string[] { "_Administrator" }), appType, new Guid("{4E8EF5F6-5F09-47DC-A0E9-466BBAE672D7}"));
                    pm.Save(new Privilege("_ViewLinks", "Allows viewing link item data", "Links", true, new string[] { "_Administrator" }), appType, new Guid("{53BAD8F6-16A4-4A77-8CFE-2859C4EBF5C0}"));
                    pm.Save(new Privilege("_EditLinkItems", "Allows viewing and editing link items", "Links", true, new string[] { "_Administrator" }), appType, new Guid("{151DB09E-217F-4B5E-A477-53FF474B36D3}"));
                }
                if (oldVersion <= new Version("4.0.0.2962"))
                {
                    pm.Save(new Privilege("_ImportTemplate", "Allows importing templates in Vehicle Tracker application", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{7673250C-BB7F-4C89-ABA1-77C28AA2790C}"));   
                }
                if (oldVersion <= new Version("4.0.0.3022"))
                {
                    // The "Workspaces" group also holds the shared and private workspace
                    // privileges from earlier blocks.
                    pm.Save(new Privilege("_ManageColumns", "Allows user manage vehicle list columns", "Workspaces", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{831F2684-789C-498C-BDCD-A3018E1C17C8}"));
                }
                if (oldVersion <= new Version("4.0.0.3043"))
                {
                    pm.Save(new Privilege("_EditCommandTags", "Allow user to edit, save and delete command tags", "Commands", true, new string[] { "_Administrator" }), appType, new Guid("{EF9027AE-7184-43D7-841C-ACCCF9E25011}"));
                    // Pairs CommandTagReader with PrivilegeKind.Allow and the trailing true,
                    // alongside _EditCommandTags in the same group.
                    pm.Save(new Privilege("_ExecuteCommandsInTag", "Allow access to commands in Command Tags", "Commands", true, new string[] { "_Administrator", "_Operator" }, typeof(CommandTagReader), PrivilegeKind.Allow, true), appType, new Guid("{7491377D-E559-4F5D-A067-B004E0E7FE74}"));
                }
                if (oldVersion <= new Version("4.0.0.3107"))
                {
                    // The only Save in this method called without a GUID, so it uses the
                    // two-argument overload. The base _ReadGeofence was saved with a GUID in the
                    // "Core" group.
                    pm.Save(new Privilege("_ReadGeofence", "Allow access to geofence tags", "Geofences", true), appType);
                    pm.Save(new Privilege("_EditGeofenceTags", "Allows user to edit geofence tags", "Geofences", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{6E505F1B-67D0-4A90-8AA6-AC7DAC20CE5A}"));
                    // _ReadGeofencesInTag uses GeofenceTagReader with PrivilegeKind.Allow and the
                    // trailing true, matching the command-tag pattern.
                    pm.Save(new Privilege("_ReadGeofencesInTag", "Allow access to geofences in tag", "Geofences", true, new string[] { "_Administrator", "_Operator" }, typeof(GeofenceTagReader), PrivilegeKind.Allow, true), appType, new Guid("{68F95E52-EC3B-4C56-BF6F-98E4567000C5}"));
                }
                if (oldVersion <= new Version("4.0.0.3330"))
                {
                    // Re-saves _EditClickScriptGeofence under its original GUID in "Core" with
                    // false and an empty role array. The two click-script privileges that follow
                    // take over in the "ClickScript" group.
                    pm.Save(new Privilege("_EditClickScriptGeofence", "Deprecated (use _EditClickScript instead)", "Core", false, new string[0]), appType, new Guid("{738B5B1B-3947-46BA-BE57-72305B48074D}"));
                    pm.Save(new Privilege("_EditClickScript", "Edit click scripts", "ClickScript", true, new string[] { "_Administrator" }), appType, new Guid("{3E9B2EDF-4E88-47C8-A094-1607776636D4}"));
                    pm.Save(new Privilege("_UseClickScript", "Use click scripts", "ClickScript", true, new string[] { "_Administrator", "_Operator" }, typeof(WelmeRel.Online.Scripting.AppScriptReader)), appType, new Guid("{B1211B68-B745-48E1-A005-E2CF26D3CB93}"));
                }
                if (oldVersion <= new Version("4.0.0.3365"))
                {
                    pm.Save(new Privilege("_LiveAddressTrackPoints", "Allow live address updating in the track points panel", "Geocoding", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{D4E99F5A-EBFB-40F7-A40F-5E67D67D3907}"));                
                }
                // Moves the click-script privileges and _EditWebServiceScript into the "ScriptApp"
                // group under their existing GUIDs and adds _EditScriptApp.
                if (oldVersion <= new Version("4.0.0.3812"))
                {
                    pm.Save(new Privilege("_EditClickScript", "Edit click scripts", "ScriptApp", true, new string[] { "_Administrator" }), appType, new Guid("{3E9B2EDF-4E88-47C8-A094-1607776636D4}"));
                    pm.Save(new Privilege("_UseClickScript", "Use click scripts", "ScriptApp", true, new string[] { "_Administrator", "_Operator" }, typeof(WelmeRel.Online.Scripting.AppScriptReader)), appType, new Guid("{B1211B68-B745-48E1-A005-E2CF26D3CB93}"));
                    pm.Save(new Privilege("_EditScriptApp", "Edit Script App", "ScriptApp", true, new string[] { "_Administrator" }), appType, new Guid("{C7F4F304-4957-44CD-A8F4-A80C308FAB17}"));
                    pm.Save(new Privilege("_EditWebServiceScript", "Allow editing Service scripts", "ScriptApp", true, new string[] { "_Administrator" }), appType, new Guid("{E129C1AD-B859-4851-8E6D-86227E010CAC}"));                
                }
                // This block and the next test the same threshold, so they always run together, in
                // this order.
                if (oldVersion <= new Version("4.0.0.4470"))
                {
                    pm.Save(new Privilege("_ChangeLiveData", "Change live data settings", "User Settings", true, new string[] { "_Administrator", "_Operator" }), appType, new Guid("{52888BCB-7B63-46E1-AFC2-D661F7D571C6}"));
                }
                if (oldVersion <= new Version("4.0.0.4470"))
                {
                    pm.Save(new Privilege("_BatchUpdateUsers", "Batch Update Users", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{66540CF7-603D-47B7-95FB-E497FD03DDAD}"));
                }
                if (oldVersion <= new Version("4.0.0.4725"))
                {
                    // Adds the "MarkerAttributes" group with _Administrator as its only role.
                    pm.Save(new Privilege("_EditMarkerAttributes", "Allow role to edit marker attributes", "MarkerAttributes", true, new string[] { "_Administrator" }), appType, new Guid("{9806577D-6392-4648-BD63-AF173A29D408}"));                
                }
                // Looks _ImportTemplate up by name before saving it with its GUID. The removal
                // runs only when a stored record is found.
                if (oldVersion <= new Version("4.0.0.4881"))
                {
                    // Need to remove the privilege first in order to update the guid
                    Privilege p = pm.GetPrivilege("_ImportTemplate");
                    // An ID above zero is treated as an existing record. For any other ID, the
                    // removal is skipped and the Save below still runs.
                    if (p.ID > 0)
                    {
                        // The removal is keyed by the privilege's ID and the full name of the
                        // PrivilegeWriter type.
                        TemplateManager t = new TemplateManager();
                        t.Remove(p.ID, typeof(PrivilegeWriter).FullName);
                    }
                    // Add back the privileges with the updated guid
                    pm.Save(new Privilege("_ImportTemplate", "Allows importing templates in Vehicle Tracker application", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{7673250C-BB7F-4C89-ABA1-77C28AA2790C}"));
                }
                if (oldVersion <= new Version("4.0.0.5026"))
                {
                    // Adds PrivilegeKind.Allow to _UseClickScript. Every other field must match
                    // the 4.0.0.3812 definition, because this Save replaces it in full.
                    pm.Save(new Privilege("_UseClickScript", "Use click scripts", "ScriptApp", true, new string[] { "_Administrator", "_Operator" }, typeof(WelmeRel.Online.Scripting.AppScriptReader), PrivilegeKind.Allow), appType, new Guid("{B1211B68-B745-48E1-A005-E2CF26D3CB93}"));
                }
                // The last block, which adds _ExportVehicleList for _Administrator only.
                if (oldVersion <= new Version("4.0.0.5068"))
                {
                    pm.Save(new Privilege("_ExportVehicleList", "Allows to export vehicle list table to csv format", "Admin", true, new string[] { "_Administrator" }), appType, new Guid("{1865D0D1-1956-4DC2-8D59-2F70F7FB9DE8}"));
                }
            }
            catch (Exception ex)
            {
                // Logs the exception type with the exception, then its message. Saves completed
                // before the failure are not undone here, and the method returns normally.
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Error while installing privileges. Message: {0}", ex.Message);
            }
        }


    }
}
