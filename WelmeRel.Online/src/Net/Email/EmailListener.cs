using System;
using System.Linq;
using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Jayrock.Json;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Email listener base class
    /// </summary>
    public abstract class EmailListener : MessageListener
    {
        /// <summary>
        /// EmailListener constructor
        /// </summary>
        protected EmailListener() { }
        /// <summary>
        /// Implements NmeaListener:Transport
        /// </summary>
        public override string Transport
        {
            get
            {
                return TransportConst.EMAIL;
            }
        }
        #region EmailListener protected instance methods
        /// <summary>
        /// Creates an email connection.
        /// </summary>
        protected abstract EmailConnection CreateEmailConnection(string strEmail);

        #endregion

        /// <summary>
        /// Implements WelmeRel.Online.Net.MessageListener : IsCompatible
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override bool IsCompatible(Privitix.Message.ProviderMessage message)
        {
            // Compatible only for email messages whose recipient maps to a device with this
            // listener's protocol ID, compared without regard to case.
            Boolean bCompatible = false;

            if (message is EmailMessage)
            {
                try
                {
                    Device device = new Device();
                    device.LoadByEmail(message.ClientAddress);

                    if (String.Compare(device.ProtocolID, ProtocolID, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        bCompatible = true;
                    }
                }
                catch (FormatException)
                {
                    // Invalid format, not compatible
                }
                catch (DeviceNotFoundException)
                {
                    // Device not found, not compatible
                }
            }

            return bCompatible;
        }

        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaListener : GetOutgoingConnection
        /// </summary>
        /// <remarks>
        /// Use this function to request an outgoing connection. Use this function to request an outgoing connection. This base implementation checks for an already existing outgoing connection for the specified device. Otherwise a new connection created with the authentication provider and authentication successful is signalled to the connection. Inheriting classes reimplementing this function will want to do the exact same steps as this base implementation.
        /// </remarks>
        /// <param name="devTarget"></param>
        /// <param name="userSender"></param>
        /// <returns></returns>
        public override NmeaConnection GetOutgoingConnection(Device devTarget, User userSender)
        {
            // An email connection needs a target address, so a device without one fails before any
            // connection is looked up or created.
            if (String.IsNullOrEmpty(devTarget.Email))
            {
                throw new InvalidOperationException("Cannot create outgoing email connection from device without email address set");
            }

            // An existing outgoing connection for the device is reused; only when there is none is
            // a new one created, started and logged in.
            NmeaConnection conn = base.GetOutgoingConnection(devTarget, userSender);

            if (conn == null)
            {
                conn = CreateEmailConnection(devTarget.Email);
                // Must be set before StartConnection so the connection is registered as outgoing.
                conn.Outgoing = true;

                StartConnection(conn);

                // Devices are always authenticated
                conn.Login(devTarget);
            }

            return conn;
        }

        public override void MessageFromProvider(ProviderMessage message)
        {
            // Inbound email is not handled, so any message from a provider throws.
            throw new NotImplementedException("POP not implemeted.");
        }

        protected override void OnStart()
        {
        }

        protected override void OnStop()
        {
        }
    }
}
