using System;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online.Directory;

using NLog;

namespace WelmeRel.Online.Net.Orbcomm
{
    /// <summary>
    /// Handles a connection from ORBCOMM. Since it is not a persistent
    /// connection, there is not high level of functioning here.
    /// </summary>
    public abstract class OrbcommConnection : NmeaConnection
    {        
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private string m_strMessageFrom = null;

        /// <summary>
        /// strMessageFrom is the sender address of the message. It serves as ClientAddress and as
        /// the key this connection matches on.
        /// </summary>
        public OrbcommConnection(string strMessageFrom)
        {
            this.m_strMessageFrom = strMessageFrom;
        }

        /// <summary>
        /// Start the connection.
        /// </summary>
        public override void Start()
        {            
            //No need to initiate anything, as soon as we receive a HTTP request we will
            //handle as an Orbcomm connection.
        }

        public override string Transport
        {
            get { return "orb"; }
        }

        /// <summary>
        /// ClientAddress, the unqiue identification of the client.
        /// </summary>
        public override string ClientAddress
        {
            get
            {
                return this.m_strMessageFrom;
            }
        }

        /// <summary>
        /// Do nothing here since we don't have to persist the connection between
        /// http posts.
        /// </summary>        
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            //Do nothing here. We need no persistent connection.
            //Just send everything in DeviceToProtocol and receive every response
            //in ProtocolToDevice.
        }

        /// <summary>
        /// A plain string compares equal when it matches the sender address, which lets a
        /// connection be found by client address. Any other object falls back to base equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bEqual = false;
            if (obj != null)
            {
                // Checks the exact type, so only a System.String takes the address comparison.
                if (obj.GetType().Equals(typeof(string)))
                { 
                    string strOrbOther = (string)obj;
                    bEqual = strOrbOther.Equals(m_strMessageFrom);
                }
                else
                {
                    bEqual = base.Equals(obj);
                }
            }

            return bEqual;
        }
    }
}
