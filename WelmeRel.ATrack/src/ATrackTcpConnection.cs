/*
 * Sends and routes ATrack traffic for one pooled TCP device connection. CreateProtocol attaches an
 * ATrackProtocol bound to this connection, and RestartPooledConnection clears that protocol's
 * parser state when the connection is restarted. Outgoing commands pass through
 * DoProtocolToDevice. Most commands are wrapped for GPRS and handed to the base sender. For AT5
 * and AU7 definitions with the Iridium meta field switched on, the command is instead emailed
 * through a gateway as the system user.
 */
using System;
using System.Text;

using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Directory;

using Privitix.Geo;

using WelmeRel.Online;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Notification.Email.Command;
using WelmeRel.Online.Net.Direct;

using System.Net.Sockets;
using NLog;


namespace WelmeRel.ATrack
{
    public class ATrackTcpConnection : TcpPoolConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public ATrackTcpConnection(Socket socket)
            : base(socket)
        {
        }


        public override bool RestartPooledConnection(TcpConnection connNew, byte[] arrData)
        {
            // Only protocols that implement IPoolParser are reset, and the reset runs before the
            // base restart receives connNew and arrData.
            IPoolParser pool = Protocol as IPoolParser;
            if (pool != null)
                pool.Reset();

            return base.RestartPooledConnection(connNew, arrData);
        }

        protected override Protocol CreateProtocol()
        {
            return new ATrackProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // A missing definition or a missing meta field leaves this null, which sends the
            // command down the GPRS branch below.
            DeviceDefinitionMetaField fieldIridium = (this.Device.DeviceDefinition != null) ? this.Device.DeviceDefinition.GetMetaFieldByName("Enable Iridium Communication") : null;
            // Convert.ToBoolean treats a null Value as false and parses strings such as "True".
            // The gateway path needs both the flag and an AT5 or AU7 definition.
            if (fieldIridium != null && Convert.ToBoolean(fieldIridium.Value) &&
                ((this.Device.DeviceDefinition is ATrackDeviceDefinitionAT5)
                || (this.Device.DeviceDefinition is ATrackDeviceDefinitionAU7)))
            {
                DoCommandToDeviceViaGateway(arrData);
            }
            else
            {
                byte[] arrDataNew = ATrackProtocol.WrapGprsCommand(arrData);
                // A changed length means wrapping added bytes, so the wrapped form is raised as
                // raw outgoing data. The base always sends the wrapped array.
                if (arrDataNew.Length != arrData.Length)
                {
                    this.TriggerRawDataToDevice(arrDataNew);
                }
                base.DoProtocolToDevice(arrDataNew);
            }
        }

        /// <summary>
        /// Sends the command to the device using an email gateway.
        /// For this to work the Iridium address of the device should be
        /// configured to the gateway address.
        /// </summary>
        /// <param name="arrData">Command to send to device.</param>
        private void DoCommandToDeviceViaGateway(byte[] arrData)
        {
            string gatewayAddress = "data@sbd.iridium.com";
            SystemUser owner = new SystemUser();

            // Everything inside runs as a new SystemUser, which is also the identity the direct
            // client connects with.
            using (AuthenticationManager.SwitchUser(owner))
            {
                WelmeRelClientDirect stream = new WelmeRelClientDirect();
                try
                {
                    stream.Connect(owner);
                    // The subject is a fixed prefix plus the device IMEI, and the body is the
                    // command decoded as ASCII. A note of the redirection is then raised as raw
                    // outgoing data.
                    stream.CmdToServer(new SendEmailOutgoingCmdBuilder(null,
                        gatewayAddress, "Joubeh-" + this.Device.IMEI, System.Text.Encoding.ASCII.GetString(arrData), false));
                    string message = String.Format("The command '{0}' was redirected to '{1}'",
                        System.Text.Encoding.ASCII.GetString(arrData), gatewayAddress);
                    TriggerRawDataToDevice(System.Text.Encoding.ASCII.GetBytes(message));
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the caller sees no error. The client
                    // is disconnected in every case.
                    m_nlog.ErrorException(String.Format("Error when sending email to address '{0}'", gatewayAddress), ex);
                }
                finally
                {
                    stream.Disconnect();
                }
            }
        }
    }
}
