/*
 * Sends commands to the server for derived service facades. DisconnectDevice opens its own TCP
 * command session, while SendCommandTrusted picks an in-process client inside the service and a
 * trusted TCP client elsewhere. SendCommand wraps the trusted path in a temporary switch to the
 * system user. Every method logs failures through the shared class logger: DisconnectDevice and
 * SendCommandTrusted rethrow them, and ResetNmeaSessionCache does not.
 */
using System;
using System.Collections.Generic;
using Privitix.Web.Services;
using WelmeRel.Client;
using WelmeRel.Directory;
using Privitix.Directory;
using Privitix.Nmea.Command;
using Detect = WelmeRel.Online.Configuration.ServerCapabilities;
using Nmea = Privitix.Nmea;
using WelmeRel.Online;
using WelmeRel.Online.Net.Direct;
using NLog;

namespace WelmeRel.Directory.Service
{
	/// <summary>
	/// Base facade for sending commands to the server.
	/// </summary>
	public abstract class GateFacade : ServiceFacadeBase
	{
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		protected GateFacade () {}

        protected void DisconnectDevice(IEnumerable<int> enDeviceIDs)
        {
            try
            {
                if (enDeviceIDs != null)
                {
                    // The sequence is copied to a list once, so it is enumerated a single time and
                    // can be counted. A null or empty input sends nothing and opens no connection.
                    List<int> lstDeviceIDs = new List<int>(enDeviceIDs);

                    if (lstDeviceIDs.Count > 0)
                    {
                        // Each call opens its own connection and logs in with the system account,
                        // sends the one command and then closes the connection.
                        WelmeRelClientCmd client = new WelmeRelClientCmd(Detect.ServiceAddress(), Detect.TcpNmeaPort());
                        client.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);                        

                        DisconnectDeviceCmdBuilder cmdDiscon = new DisconnectDeviceCmdBuilder(lstDeviceIDs.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.DeviceIDs);
                        client.CmdToServer(cmdDiscon);

                        client.Disconnect();
                    }
                }
            }
            catch (Exception ex) 
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }            
        }

        /// <summary>
        /// Sends a command to WelmeRel Server.
        /// </summary>
        /// <param name="cmd">NMEA formatted string</param>
        protected Nmea.Command.GenericCmd SendCommand(Nmea.FRCMD cmd)
        {
            // Disposing the user switch at the end of the block limits the system identity to this
            // one send, whether it returns or throws.
            using (AuthenticationManager.SwitchUser(new WelmeRel.Online.Directory.SystemUser()))
            {
                return SendCommandTrusted(cmd);
            }
        }

        /// <summary>
        /// Sends a command to WelmeRel Server. This can be done only from the Service.
        /// </summary>
        /// <param name="cmd">NMEA formatted string</param>
        protected Nmea.Command.GenericCmd SendCommandTrusted(Nmea.FRCMD cmd)
        {
            GenericCmd objRespCmd = null;
            try
            {
                // Inside the service process the command reaches the device through the direct
                // client; anywhere else it goes over TCP through the trusted client. The method
                // returns whatever response command the chosen client sets.
                if (GateApplication.IsService)
                {
                    //Send Nmea msg to connected device
                    WelmeRelClientDirect.Execute(cmd, out objRespCmd);
                }
                else
                {
                    WelmeRel.Online.Net.Tcp.WelmeRelClientTrust.Execute(cmd, out objRespCmd);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }

            return objRespCmd;
        }

        /// <summary>
        /// Make NmeaSessions re-evalute their caches
        /// </summary>
        protected void ResetNmeaSessionCache()
        {
            try
            {
                //Make NmeaSessions reset their caches
                SendCommandTrusted(new Privitix.Nmea.Command.Cache(new AuthenticationManager(), Privitix.Nmea.Command.ICacheAction.Clear, null));
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }

	}
}
