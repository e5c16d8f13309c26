/*
 * Installable TCP listener for the WelmeRel protocol. On start it registers the protocol, clears
 * the WelmeRelProtocol cache and then begins listening, turning each accepted socket into a
 * WelmeRelTcpConnection. Install and Upgrade both end in m_InstallSettings, which writes default
 * server settings only where they are missing; Upgrade first runs the database migrations chosen
 * by the version being upgraded from.
 */
using Privitix.IocSetup;
using Privitix.Json.Rpc;
using System;

using System.Collections.Generic;
using System.Data;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.Message;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Tcp
{
    /// <summary>
    /// TCP listener for the WelmeRel protocol. Install and Upgrade seed server settings and migrate
    /// stored device records.
    /// </summary>
    [Loadable(Installable = true, Description = "WelmeRel Protocol over TCP/IP")]
    public class WelmeRelTcpListener : TcpNmeaListener
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void OnStart()
        {
            WelmeRelTcpProtocol prot = new WelmeRelTcpProtocol(null);
            prot.InstallProtocol();
            WelmeRelProtocol.ClearCache();
            
            base.OnStart();
        }

        protected override TcpConnection CreateTcpConnection(System.Net.Sockets.Socket socket)
        {
            return new WelmeRelTcpConnection(socket);
        }

        /// <summary>
        /// A fresh install enables the listener on port 30175, runs the base install, then seeds
        /// settings with bFirstInstall true.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            Enabled = true;
            ServerPort = 30175;

            base.Install(typeInfo);
            m_InstallSettings(true);
        }

        /// <summary>
        /// Each step runs when the old version is at or below its threshold, in ascending order, so
        /// skipping several releases runs every missed step. Example: from 3.1.0.4800 the 5002,
        /// 5158 and 4.0.0.1626 steps run and the earlier three do not. OldVersion must parse as a
        /// Version, or the constructor throws before any step runs.
        /// </summary>
        public override void Upgrade(LoadableType typeInfo)
        {
            if (new Version(typeInfo.OldVersion) <= new Version(3, 0, 0, 3572))
            {
                new UpgradeDAO().Upgrade_3_0_0_3573();
            }
            if (new Version(typeInfo.OldVersion) <= new Version(3, 1, 0, 3907))
            {
                // Turns UseTimeZoneTrackOffset on for installations from 3.1.0.3907 or older,
                // ahead of m_InstallSettings, whose upgrade default for a missing value is off.
                SiteSettings settings = new SiteSettings();

                settings.LoadByNamespace(Settings.WelmeRelServerNamespace);

                settings.SetValue("UseTimeZoneTrackOffset", true);

                settings.Update();
            }

            if (new Version(typeInfo.OldVersion) <= new Version(3, 1, 0, 4726))
            {
                new UpgradeDAO().Upgrade_3_1_0_4727();
            }
            if (new Version(typeInfo.OldVersion) <= new Version(3, 1, 0, 5001))
            {
                new UpgradeDAO().Upgrade_3_1_0_5002();
            }
            if (new Version(typeInfo.OldVersion) <= new Version(3, 1, 0, 5158))
            {
                new Upgrade5158().Run();
            }

            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 1626))
            {
                new UpgradeDAO().Upgrade_4_0_0_1626();
            }

            // Settings are seeded after the migrations and before the base upgrade, with
            // bFirstInstall false.
            m_InstallSettings(false);

            base.Upgrade(typeInfo);
        }

        /// <summary>
        /// Each block loads its namespace afresh and writes a value only when the name is absent,
        /// so stored values survive every install and upgrade; bFirstInstall picks defaults that
        /// differ between a new installation and an upgraded one. The last two blocks also rewrite
        /// a minimum filter still holding a specific value, and they call Update every time.
        /// </summary>
        private void m_InstallSettings(bool bFirstInstall)
        {
            SiteSettings settings = new SiteSettings();

            // Setting Unsafe when first install SmartPipe
            settings.LoadByNamespace("SmartPipe");
            if (settings.ContainsValueName("Unsafe") == false)
            {
                settings.SetValue("Unsafe", false);
                settings.Update();
            }

            // Set NmeaRouter OFF when first installing
            settings = new SiteSettings();
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
            if (settings.ContainsValueName("NmeaRouter") == false)
            {
                // A missing NmeaRouter becomes false on a first install and true when it is first
                // added during an upgrade.
                settings.SetValue("NmeaRouter", !bFirstInstall);
                settings.Update();
            }

            // Set UseTimeZoneTrackOffset ON when first installing
            settings = new SiteSettings();
            settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            if (settings.ContainsValueName("UseTimeZoneTrackOffset") == false)
            {
                // The opposite of NmeaRouter: true on a first install, false when first added
                // during an upgrade.
                settings.SetValue("UseTimeZoneTrackOffset", bFirstInstall);
                settings.Update();
            }

            // Change FarFuture from 1 day to 12 hours
            settings = new SiteSettings();
            settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            if (settings.ContainsValueName("FarFuture") == false)
            {
                // 43200.0 is twelve hours in seconds; an installation that already stores
                // FarFuture keeps its value.
                settings.SetValue("FarFuture", 43200.0);
                settings.Update();
            }

            // Change DefaultDirectionFilter 
            settings = new SiteSettings();
            settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            if (settings.ContainsValueName("DefaultDirectionFilter") == false)
            {
                settings.SetValue("DefaultDirectionFilter", 30.0);
            }
            // A MinDirectionFilter read as 40.0 becomes 30.0, matching the direction_filter
            // rewrite from 40 to 30 in Upgrade_3_1_0_5002; any other value is kept.
            if ((double)settings.GetValue("MinDirectionFilter", null, typeof(double), 40.0) == 40.0)
            {
                settings.SetValue("MinDirectionFilter", 30.0);
            }
            settings.Update();

            // Set speed filter
            settings = new SiteSettings();
            settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            if ( settings.ContainsValueName("DefaultSpeedFilter") == false ) {
                settings.SetValue("DefaultSpeedFilter", 2.8);
            }
            // Likewise a MinSpeedFilter read as 0.0 becomes 2.8, the value Upgrade_4_0_0_1626
            // writes into track_recorder rows with speed_filter 0.
            if ( (double)settings.GetValue("MinSpeedFilter", null, typeof(double), 0.0 ) == 0.0 ) {
                settings.SetValue("MinSpeedFilter", 2.8);
            }
            settings.Update();
        }

        public override string ProtocolID
        {
            get
            {
                return "WelmeRel";
            }
        }

        /// <summary>
        /// Holds the raw SQL migration statements that Upgrade and Upgrade5158 run through
        /// ExecuteNonQuery.
        /// </summary>
        private class UpgradeDAO : DAOBase
        {
            public UpgradeDAO()
                : base(null)
            {
            }

            /// <summary>
            /// Sets save_changes_only on each dictionary entry whose input field has
            /// save_changes_only on in a device definition linked to that entry's dictionary; the
            /// correlated subquery ties the definition to the row being updated.
            /// </summary>
            public void Upgrade_3_0_0_3573()
            {
                ExecuteNonQuery(@"UPDATE msg_field_dictionary_entry 
                    SET save_changes_only = 1 
                    WHERE in_msg_field_id IN (SELECT ddf.msg_field_id FROM device_def_field ddf 
                        INNER JOIN device_def_msg_field_dictionary ddmfd ON ddmfd.dev_def_id = ddf.dev_def_id 
                        WHERE ddf.save_changes_only = 1 AND ddmfd.msg_field_dict_id 
                            = msg_field_dictionary_entry.msg_field_dict_id) ");
            }

            /// <summary>
            /// Clamps negative ground speeds to zero; zero and positive values are untouched.
            /// </summary>
            public void Upgrade_3_1_0_4727()
            {
                ExecuteNonQuery("UPDATE gate_user SET ground_speed = 0 WHERE ground_speed < 0");
            }

            public void Upgrade_3_1_0_5002()
            {
                ExecuteNonQuery("UPDATE track_recorder SET direction_filter = 30 WHERE direction_filter = 40");
            }

            /// <summary>
            /// Stamps the fixed guid on one definition, with the int ID concatenated into the SQL;
            /// Upgrade5158 passes 0 when it found no generic definition.
            /// </summary>
            public void Update_Guid(int iDevDefID)
            {
                ExecuteNonQuery("UPDATE device_def SET guid = 'e372df53-c9d2-4123-ab38-bbb872653699' WHERE dev_def_id = " + iDevDefID);
            }

            public void Upgrade_4_0_0_1626()
            {
                ExecuteNonQuery("UPDATE track_recorder SET speed_filter = 2.8 WHERE speed_filter = 0");
            }
        }

        /// <summary>
        /// Gives active WelmeRel devices with no message mapper a device definition and mapper,
        /// based on the owner's original application.
        /// </summary>
        private class Upgrade5158 : DAOReaderBase
        {
            /// <summary>
            /// Ensures a definition with the fixed guid exists by stamping it on the first
            /// GenericDeviceDefinition when none has it, then loads it again; if it is still
            /// missing nothing else runs. Otherwise each listed device is loaded and only WelmeRel
            /// ones are updated: a missing definition becomes the base one, and a missing mapper
            /// becomes the dictionary of a mapper found for the base definition and the owner's
            /// original application.
            /// </summary>
            public void Run()
            {
                DeviceDefinitionReader ddr = new DeviceDefinitionReader();
                DeviceDefinition ddBase = ddr.GetByGuid(new Guid("{E372DF53-C9D2-4123-AB38-BBB872653699}"));
                if (ddBase == null)
                {
                    int iDevDefID = 0;
                    foreach (DeviceDefinition dd in ddr.LoadByType("WelmeRel.Online.Directory.ReferenceDevice.GenericDeviceDefinition"))
                    {
                        iDevDefID = dd.ID;
                        break;
                    }
                    
                    new UpgradeDAO().Update_Guid(iDevDefID);
                }


                // Rows are collected before any device is loaded, so enumeration of Execute is
                // finished before the Device and mapper reads start.
                List<Dictionary<string, int>> lstDevices = new List<Dictionary<string, int>>();
                ddBase = ddr.GetByGuid(new Guid("{E372DF53-C9D2-4123-AB38-BBB872653699}"));
                if (ddBase != null)
                {
                    foreach (IDataReader dr in Execute())
                    {
                        Dictionary<string, int> d = new Dictionary<string, int>();
                        d["original_application_id"] = GetInteger(dr, "original_application_id");
                        d["device_id"] = GetInteger(dr, "device_id");
                        lstDevices.Add(d);
                    }

                    foreach (Dictionary<string, int> d in lstDevices)
                    {
                        // A failure on one device is logged with its ID and the loop moves on to
                        // the next.
                        try
                        {
                            Device dev = new Device();
                            dev.LoadByID(d["device_id"]);
                            if (dev.ProtocolID == "WelmeRel")
                            {
                                if (dev.DeviceDefinitionID == 0)
                                {
                                    dev.DeviceDefinition = ddBase;
                                }
                                if (dev.DeviceMessageMapperID == 0)
                                {
                                    DeviceDefinitionMapperReader reader = new DeviceDefinitionMapperReader();
                                    int iMsgFieldDictID = 0;
                                    // When several mappers match, the last one enumerated wins;
                                    // none leaves 0 and no mapper is set, although a definition
                                    // change is still saved.
                                    foreach (DeviceDefinitionMapperBag bag in reader.GetByDeviceDefinitionAndApplication(ddBase.ID, d["original_application_id"]))
                                    {
                                        iMsgFieldDictID = bag.MessageFieldDictID;
                                    }
                                    if (iMsgFieldDictID != 0)
                                    {
                                        dev.DeviceMessageMapperID = iMsgFieldDictID;
                                    }
                                }
                                dev.Update();
                            }
                        }
                        catch (Exception e)
                        {
                            m_nlog.ErrorException(string.Format("Failed to set Device Type + Mapper for device id {0}", d["device_id"]), e);
                        }
                    }
                }
            }

            /// <summary>
            /// Selects devices with protocol WelmeRel and no message dictionary, owned by active
            /// users whose original application is non-zero and who belong to that application's
            /// 'Vehicles' group.
            /// </summary>
            protected override string GetSqlCommand()
            {
                return "SELECT u.original_application_id, d.device_id, g.group_id "
                    + "FROM device d "
                    + "INNER JOIN users u ON d.owner_id = u.user_id "
                    + "INNER JOIN user_groups ug ON ug.user_id = u.user_id "
                    + "INNER JOIN groups g ON g.group_id = ug.group_id "
                    + "WHERE g.application_id = u.original_application_id AND g.group_name = 'Vehicles' "
                    + "AND d.protocol_id = 'WelmeRel' AND u.active = 1 AND d.msg_field_dict_id IS NULL "
                    + "AND u.original_application_id != 0 ";
            }
        }
    }
}
