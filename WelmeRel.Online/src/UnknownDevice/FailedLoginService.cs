/*
 * Plugin service that records failed logins. While running, it subscribes to the NMEA
 * application's LoginFailed event and turns each event into a FailedLoginBag saved through
 * UnknownDeviceManager. Install and upgrade run ExecuteUpgrade over the range of versions being
 * crossed.
 */
using System;
using Privitix.Reflection;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.UnknownDevice
{
        [Loadable(Installable=true, Description="FailedLogin service")]
        public class FailedLoginService : ServicePlugin
        {
                public override void Install(LoadableType loadableType)
                {
                        // Upgrade will do installation procedures from the complete list of upgrades
                        Enabled = true;
                        this.ExecuteUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));

                        base.Install(loadableType);
                }

                public override void Upgrade(LoadableType loadableType)
                {
                        // Upgrade will do installation procedures from the complete list of upgrades
                        ExecuteUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
                        base.Upgrade(loadableType);
                }

                protected void ExecuteUpgrade(Version oldVersion, Version newVersion)
                {
                        // Upgrading from 3.1.0.4000 empties the table; upgrading from 3.1.0.5000
                        // keeps it.
                        if (oldVersion < new Version("3.1.0.4730"))
                        {
                                GateDAOFactory.GetDAOFactory().GetFailedLoginDAO().ExecuteNonQuery("DELETE FROM failed_login");
                        }
                }

                protected override void OnStart()
                {
                        NmeaServiceApplication nmeaApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                        // Paired with the removal in OnStop, so a stopped service no longer
                        // records attempts.
                        nmeaApp.LoginFailed += new GateApplication.LoginFailedHandler(nmeaApp_LoginFailed);
                }

                protected override void OnStop()
                {
                        NmeaServiceApplication nmeaApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                        // A new delegate instance still removes the handler, because delegates
                        // compare equal by target and method.
                        nmeaApp.LoginFailed -= new GateApplication.LoginFailedHandler(nmeaApp_LoginFailed);
                }

                private void nmeaApp_LoginFailed(NmeaConnection nmeaConn, string strDomain, string strUsername, string strPassword)
                {
                        GateApplication application = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                        // The listener is looked up only when the connection has a protocol.
                        // Otherwise no listener is found, and port 0 and a null protocol string ID
                        // are stored.
                        NmeaListener listener = nmeaConn.Protocol != null ? application.GetListener(nmeaConn.Protocol.StringID, nmeaConn.Transport) : null;
                        UnknownDeviceManager udManager = new UnknownDeviceManager();
                        // ID 0 marks a new record; the attempt time is the connection's
                        // LastDataUTC.
                        udManager.AddFailedLogin(new FailedLoginBag(0, nmeaConn.LastDataUTC, nmeaConn.Protocol != null ? nmeaConn.Protocol.StringID : null, listener != null ? listener.ServerPort : 0, nmeaConn.Transport, nmeaConn.ClientAddress, strDomain, strUsername, strPassword));
                }
        }
}
