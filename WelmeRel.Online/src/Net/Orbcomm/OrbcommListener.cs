using System;
using System.Net;
using System.IO;

using Privitix.Message;
using Privitix.Directory;
using Privitix.DAO;

using NLog;

namespace WelmeRel.Online.Net.Orbcomm
{
    /// <summary>
    /// Incoming-only listener. GetOutgoingConnection returns null, so nothing can be sent to a
    /// device through this transport.
    /// </summary>
    public abstract class OrbcommListener : MessageListener
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The unique name of this provider type.
        /// </summary>        
        public override string Transport
        {
            get { return "orb"; }
        }

        public override WelmeRel.Online.Net.NmeaConnection GetOutgoingConnection(WelmeRel.Online.Directory.Device devTarget, Privitix.Directory.User userSender)
        {
            return null;
        }

        /// <summary>
        /// Incoming messages can be both XML responses to the polling
        /// and responses to sent data messages
        /// </summary>        
        public override bool IsCompatible(ProviderMessage message)
        {
            // A message is compatible only if a device is found by IMEI equal to its sender and
            // that device's protocol matches this listener, compared case-insensitively.
            bool bCompatible = false;
            if (message is OrbcommRetrieveMessage)
            {
                try
                {
                    // Is there a device with an compatible protocol for this sender?
                    WelmeRel.Online.Directory.Device dev = new WelmeRel.Online.Directory.Device();
                    dev.LoadByIMEI(message.ClientAddress);
                    if (String.Compare(dev.ProtocolID, this.ProtocolID, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        bCompatible = true;
                    }
                }
                catch (FormatException)
                {
                }
                catch (DeviceNotFoundException)
                {
                }
            }

            return bCompatible;
        }

        /// <summary>
        /// Found incoming message. Update our Device records and route the message to the 
        /// correct places.
        /// </summary>        
        public override void MessageFromProvider(ProviderMessage message)
        {
            var pm = message as OrbcommRetrieveMessage;
            if (pm != null)
            {
                try
                {
                    // Connections are reused per sender address, which works through
                    // OrbcommConnection.Equals with a string.
                    OrbcommConnection conn = (OrbcommConnection)this.FindConnection(message.ClientAddress);
                    if (conn == null)
                    {
                        m_nlog.Info("Start new connection for {0}", pm.MESSAGE_FROM);
                        //Connection doesn't exist
                        conn = this.CreateOrbcommConnection(pm.MESSAGE_FROM);
                        this.StartConnection(conn);
                    }

                    try
                    {
                        // EndConnectionRoundTrip runs in finally, so every started round trip is
                        // ended even when DeviceToProtocol throws.
                        conn.StartConnectionRoundTrip();

                        conn.DeviceToProtocol(pm);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        conn.EndConnectionRoundTrip();
                    }
                }
                catch (Exception e)
                {                    
                    // Exceptions are logged and never rethrown, so one bad message does not stop
                    // the caller from processing the others.
                    if (e is WelmeRel.Online.AuthorizationException)
                    {
                        //Authorization exception will generate a huge amount of log messages. Therefore
                        //we don't log it as an exception.
                        m_nlog.InfoException(e.GetType().ToString(), e);
                    }
                    else if (e is AuthenticationException)
                    {
                        //Authentication exception will generate a huge amount of log messages. Therefore
                        //we don't log it as an exception.
                        m_nlog.InfoException(e.GetType().ToString(), e);
                    }
                    else
                    {
                        m_nlog.ErrorException(e.GetType().ToString(), e);
                    }
                }
            }
        }


        /// <summary>
        /// Create a new Connection.
        /// </summary>
        protected abstract OrbcommConnection CreateOrbcommConnection(string strMessageFrom);        
 
        #region Platform

        /// <summary>
        /// Start
        /// </summary>
        protected override void OnStart()
        {            
        }

        /// <summary>
        /// Stop
        /// </summary>
        protected override void OnStop()
        {            
        }
        #endregion

    }
}
