using Privitix.Message;
using WelmeRel.Client;
using System.Collections.Generic;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using System.Threading;
using Privitix.Threading;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Base connection for a direct connection
    /// </summary>
    public abstract class DirectConnection : NmeaConnection
    {
        #region Member variables (private)
        /// <summary>
        /// Shared counter; Interlocked.Increment hands each connection a unique, nonzero address,
        /// e.g. 1, 2, 3, even across threads.
        /// </summary>
        static long _lngClientAddress = 0;
        long _lngThisAddress = 0;
        /// <summary>
        /// Set when a client acts as a device for another connection; WelmeRelClientDirect copies it
        /// onto its command connection.
        /// </summary>
        NmeaConnection m_masterConn = null;
        string m_strSlaveProtocolID = null;
        #endregion
        /// <summary>
        /// constructor
        /// </summary>
        protected DirectConnection()
        {
            _lngThisAddress = Interlocked.Increment(ref _lngClientAddress);
        }
        /// <summary>
        /// DirectConnection Start method
        /// </summary>
        public override void Start() { }
        protected override void DoDispose()
        {
        }

        /// <summary>
        /// DirectConnection DoProtocolToDevice method
        /// </summary>
        /// <param name="arrData"></param>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
        }

        #region INmeaConnection overload
        /// <summary>
        /// Implements NmeaConnection:ClientAddress
        /// </summary>
        public override string ClientAddress
        {
            get 
            {
                return _lngThisAddress.ToString();
            }
        }
        /// <summary>
        /// Implements NmeaConnection:Transport
        /// </summary>
        public override string Transport
        {
            get { return TransportConst.DIRECT; }
        }
        #endregion
        /// <summary>
        /// MasterConnection Property
        /// </summary>
        public virtual NmeaConnection MasterConnection
        {
            get
            {
                return m_masterConn;
            }
            set
            {
                m_masterConn = value;
            }
        }
        /// <summary>
        /// SlaveProtocolID Property
        /// </summary>
        public string SlaveProtocolID
        {
            get
            {
                return m_strSlaveProtocolID;
            }
            set
            {
                m_strSlaveProtocolID = value;
            }
        }
        /// <summary>
        /// virtual prtocol Initialize 
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Sends a Link-Alive ping if this is supported by this connections protocol
        /// </summary>
        public virtual void Ping()
        {
            // Protocol must already exist, or this throws.
            Protocol.Ping();
        }

        /// <summary>
        /// Configure the connection. Settings are saved with a call to update
        /// </summary>
        /// <param name="settings"></param>
        public virtual void Configure(Dictionary<string, object> settings)
        {
            // Forwards the settings to the protocol; per the summary, they are saved by a later
            // update call.
            Protocol.Configure(settings);
        }
    }
}
