/*
 * Feeds track points produced by scripts into the server as if they came from one user's device.
 * The constructor finds the listener registered for "Script" over "script". It reuses that user's
 * incoming connection or creates one, and when a new connection has no session, it picks or
 * creates a device and logs it in. RouteMessage then runs as the connection's user. It renames the
 * record keys through the device's message mapper and hands the point and the renamed values to
 * the connection's ScriptDirectProtocol.
 */
using System;
using Privitix.Message;
using WelmeRel.Client;
using System.Collections.Generic;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Geo;
using Privitix.Functional;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Routes script data through the script connection of a user
    /// </summary>
    public class ScriptDirect
    {
        /// <summary>
        /// Assigned only in the constructor and stays null when no matching listener is registered.
        /// </summary>
        private ScriptDirectConnection _conn = null;

        public ScriptDirect(int iUserID)
        {
            GateApplication gateApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            ScriptDirectListener listener = gateApp.GetListener("Script", "script") as ScriptDirectListener;
            if (listener != null)
            {
                // An existing incoming connection for this user ID is reused, so its session and
                // device carry over.
                _conn = listener.GetIncomingConnection(iUserID) as ScriptDirectConnection;

                if (_conn == null)
                {
                    _conn = listener.CreateConnection() as ScriptDirectConnection;

                    // Only a connection without a session needs a device chosen and a login.
                    if (_conn.Session == null)
                    {                        
                        Device dev = new Device();
                        DeviceReader reader = new DeviceReader();
                        // First try to avoid incuring upgrade problems if the user already added 
                        // a different device/protocol.
                        String strIMEI = null;
                        // The first of the user's devices with a non-empty IMEI wins, whatever its
                        // protocol; for example, devices with IMEIs "" and "A" give "A".
                        foreach (DeviceBag eachUserDevice in reader.GetByOwnerID(iUserID))
                        {
                            if (!String.IsNullOrEmpty(eachUserDevice.IMEI))
                            {
                                strIMEI = eachUserDevice.IMEI;
                                break;
                            }
                        }
                        if (strIMEI != null)
                        {
                            // Loading that existing device avoids adding a second, Script-only
                            // device for the user.
                            dev.LoadByIMEI(strIMEI);
                        }
                        else
                        {
                            // the user is not added to a device yet. 
                            // try loading "Script" device, and create him if it doesn't exist
                            try
                            {
                                // Looks for a device the user owns whose protocol is Script.
                                dev.LoadByOwnerAndProtocol(iUserID, "Script");
                            }
                            catch (DeviceNotFoundException)
                            {
                                // When none is found, a device named and typed Script is created
                                // for the user and saved, so later calls find it by owner and
                                // protocol.
                                GateUser usr = new GateUser();
                                usr.LoadByID(iUserID);

                                dev.DeviceOwner = usr;
                                dev.DeviceName = "Script";
                                dev.ProtocolID = "Script";
                                dev.Update();
                            }

                        }

                        // Login changes the current session, so the caller's session is kept here
                        // and restored in the finally block even if Login throws.
                        Session sessTmp = Session.CurrentSession;
                        
                        try
                        {
                            _conn.Login(dev);
                        }
                        finally
                        {
                            // Ends the round trip that the login left current, then restarts the
                            // one saved above.
                            Session.EndSessionRoundTrip();
                            Session.StartSessionRoundTrip(sessTmp);
                        }
                    }
                }
            }
        }



        public void RouteMessage(TrackPoint trackPoint, Dictionary<string, object> records, Privitix.Functional.Func<string, bool> isModifiedHandle)
        {
            // Mapping and processing run as the connection's user, and the using block switches
            // back on exit.
            using (AuthenticationManager.SwitchUser(_conn.GateUser))
            {
                WelmeRel.Online.Directory.Device device = _conn.Device;

                Privitix.Message.MessageFieldDictionary mapper = device.DeviceMessageMapper;
                Dictionary<string, object> mapped = new Dictionary<string, object>();

                // Without a mapper, mapped stays empty and Process receives no record values.
                if (mapper != null)
                {
                    IList<Privitix.Message.MessageFieldDictionaryEntry> entries = mapper.FieldEntries;

                    // Each record key is compared with every entry's output field name and stored
                    // under that entry's input field name. For example, record "spd"=5 and an
                    // entry mapping out "spd" to in "Speed" give mapped["Speed"]=5, while
                    // unmatched keys are dropped.
                    foreach (string name in records.Keys)
                    {
                        foreach (Privitix.Message.MessageFieldDictionaryEntry entry in mapper.FieldEntries)
                        {
                            if (name == entry.OutMessageField.Name)
                            {
                                // Dictionary.Add throws if two matches produce the same input
                                // field name.
                                mapped.Add(entry.InMessageField.Name, records[name]);
                            }
                        }
                    }
                }
                ((ScriptDirectProtocol)_conn.Protocol).Process(trackPoint, mapped);
            }

        }
    }
}
