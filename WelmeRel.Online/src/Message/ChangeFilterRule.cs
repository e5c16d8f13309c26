/*
 * Decides which records of an incoming message are worth saving by comparing each one with the
 * last stored value for the same field. It only raises save flags on the message or clears a
 * record's own flag; the final storage decision is left to later steps. Changes to fields named in
 * a lazily built, process-wide list only ask to be saved along with the track point, instead of
 * forcing the message save. History messages skip the comparison entirely.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Localization;
using Privitix.Threading;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;
using NLog;

namespace WelmeRel.Online.Message
{

    /// <summary>
    /// Filters incoming data to only save records that have been changed since last message.
    /// </summary>
    [Loadable(Installable = true, Description = "Filter incoming data to only save records that have been changed since last message")]
    public class ChangeFilterRule : RecorderRule
    {
        /// <summary>
        /// Field names whose changes alone do not force a save; built once by SaveIfList and shared
        /// by every instance.
        /// </summary>
        private static List<string> _lstSaveIf = null;

        private static volatile bool _bSaveIfLoaded = false;

        /// <summary>
        /// Starts from six built-in names, then applies the SaveIfList site settings in order. A
        /// setting whose value is false removes its key, and any other value, null included, adds
        /// it. For example, HDOP=false drops HDOP, so HDOP changes then force a save; a new key set
        /// to true is added. Adding a name already present leaves a duplicate, which Contains
        /// tolerates.
        /// </summary>
        private static List<string> SaveIfList
        {
            get
            {
                if (!_bSaveIfLoaded)
                {
                    DAOFactory.EnsureConnection();

                    using (TimedLock.Lock(_oLock, "m_GetSaveIfList"))
                    {
                        // denne er ok! dette kan vere fordi anna tråd har oppdatert verdien 
                        // mellom fyrste testen på null og venta og låsa tråden.
                        if (_lstSaveIf == null)
                        {
                            _lstSaveIf = new List<string>();
                            _lstSaveIf.Add("GsmSignalLevel");
                            _lstSaveIf.Add("HDOP");
                            _lstSaveIf.Add("OdometerAcc");
                            _lstSaveIf.Add("Battery Voltage");
                            _lstSaveIf.Add("BatteryLevel");
                            _lstSaveIf.Add("SatelliteCount");
                            try
                            {
                                SiteSettings setts = new SiteSettings();
                                setts.LoadByNamespace("SaveIfList");
                                for (int i = 0; i < setts.Count; i++)
                                {
                                    SettingsItem setting = (SettingsItem)setts[i];

                                    String key = setting.key;
                                    if (setting.value != null && !((bool)setting.value))
                                    {
                                        _lstSaveIf.Remove(key);
                                    }
                                    else
                                    {
                                        _lstSaveIf.Add(key);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If loading fails, whatever was applied so far stays in the list
                                // and it is still marked loaded, so the settings are not read
                                // again for the life of the process.
                                LogManager.GetCurrentClassLogger().ErrorException("Failed to load 'SaveIfList'", ex);
                            }
                            _bSaveIfLoaded = true;
                        }
                    }
                }
                return _lstSaveIf;
            }
        }

        private static object _oLock = new object();

        ///<inheritdoc />
        public override void ProcessMessage(GateMessageWriter gateMessage, Device device)
        {
            if (!device.IsDeviceHistory(gateMessage.TrackPoint))
            {
                foreach (GateMessageRecord curRecord in gateMessage.Records)
                {
                    if (curRecord.SaveFlag)
                    {
                        GateMessageRecord previousRec = NmeaConnection.CurrentRecords.FindRecord(curRecord.Field.ID);
                        // A record still flagged for saving is compared with the current stored
                        // record for its field, using the original data on both sides; a missing
                        // previous record counts as a change.
                        if (previousRec != null && previousRec.OriginalRecord.RecordData.Equals(curRecord.OriginalRecord.RecordData))
                        {
                            // Unchanged value, e.g. 80 followed by 80: a SaveChangesOnly record
                            // loses its own save flag, while an unchanged record of any other kind
                            // forces the whole message to be saved.
                            curRecord.Unchanged = true;
                            if (curRecord.SaveChangesOnly)
                            {
                                // We just discovered that the 'SaveChangesOnly' record has not changed. Don't save it or trigger the NmeaConnection to save less if there than is required.
                                curRecord.SaveFlag = false;
                            }
                            else
                            {
                                // Store the message since 'none save changes only' delta set just had an unchanged value.
                                gateMessage.SaveFlag = true;
                            }
                        }
                        else
                        {
                            // Always save if we have a delta.

                            if (SaveIfList.Contains(curRecord.Field.Name))
                            {
                                // A changed value in a listed field, e.g. HDOP going from 1.2 to
                                // 0.9, only asks to be saved together with a saved track point; a
                                // change in any other field sets the message save flag.
                                gateMessage.SaveIfTrackPointSaved = true;
                            }
                            else
                            {
                                gateMessage.SaveFlag = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // For history we want to save all trackpoints, therefore save all records we want to.
                foreach (GateMessageRecord curRecord in gateMessage.Records)
                {
                    // Every flagged record is kept here: SaveChangesOnly ones are tied to the
                    // track point being saved, and the rest force the message save.
                    if (curRecord.SaveFlag)
                    {
                        if (curRecord.SaveChangesOnly)
                        {
                            gateMessage.SaveIfTrackPointSaved = true;
                        }
                        else
                        {
                            gateMessage.SaveFlag = true;
                        }
                    }
                }
            }
        }

        ///<inheritdoc />
        public override void Install(LoadableType typeInfo)
        {
            // Installs the rule enabled at execution order 200 in a new recorder chain and
            // persists it through Update.
            Enabled = true;
            ExecutionOrder = 200;
            Name = "Delta Filter Recorder Rule";
            Description = "Filter incoming data to only save records that have been changed since last message";
            Chain = new RecorderRuleChain();
            Update();
        }
    }
}
