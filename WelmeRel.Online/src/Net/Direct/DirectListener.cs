using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Base listener for a direct connection
    /// </summary>
    public abstract class DirectListener : NmeaListener
    {
        /// <summary>
        /// DirectListener constructor
        /// </summary>
        protected DirectListener()
        {
        }
        /// <summary>
        /// abstract CreateDirectConnection method
        /// </summary>
        /// <returns></returns>
        public abstract DirectConnection CreateDirectConnection();
        /// <summary>
        /// virtual StartDirectConnection method
        /// </summary>
        /// <param name="nmeaConn"></param>
        public virtual void StartDirectConnection(DirectConnection nmeaConn)
        {
            // Subclasses may override, but the connection must still be started before it is
            // logged in and used.
            StartConnection(nmeaConn);
        }
        /// <summary>
        /// DirectListener onStart method
        /// </summary>
        protected override void OnStart()
        {
        }
        protected override void OnStop()
        {
        }
        /// <summary>
        /// Implements NmeaListener:Transport
        /// </summary>
        public override string Transport
        {
            get { return TransportConst.DIRECT; }
        }
    }
}
