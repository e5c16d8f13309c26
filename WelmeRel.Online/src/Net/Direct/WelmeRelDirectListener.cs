using WelmeRel.Client;
using Privitix.Message;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Listener for WelmeRel Direct protocol
    /// </summary>
    [Loadable(Installable=true, Description="WelmeRel Protocol over Direct")]
    public class WelmeRelDirectListener : DirectListener
    {
        #region MarshalDirectory Members

        /// <summary>
        /// Virtual install implemented in MarshalBase.
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(LoadableType typeInfo)
        {
            // Set before base.Install so the listener is installed already enabled.
            Enabled = true;
            base.Install(typeInfo);
        }

        #endregion

        #region DirectListener protected instance methods

        /// <summary>
        /// Creates an incoming WelmeRel direct connection
        /// </summary>
        /// <returns></returns>
        public override DirectConnection CreateDirectConnection()
        {
            return new WelmeRelDirectConnection();
        }

        #endregion

        #region INmeaListener Members

        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaListener:GetOutgoingConnection
        /// </summary>
        /// <remarks>
        /// Use this function to request an outgoing connection. Use this function to request an outgoing connection. This base implementation checks for an already existing outgoing connection for the specified device. Otherwise a new connection created with the authentication provider and authentication successful is signalled to the connection. Inheriting classes reimplementing this function will want to do the exact same steps as this base implementation.
        /// </remarks>
        /// <param name="devTarget"></param>
        /// <param name="userSender"></param>
        /// <returns></returns>
        public override NmeaConnection GetOutgoingConnection(Device devTarget, User userSender)
        {
            // Reuses the device's existing outgoing connection when there is one; otherwise a new
            // one is started, then logged in as the device.
            NmeaConnection conn = base.GetOutgoingConnection(devTarget, userSender);

            if (conn == null)
            {
                conn = CreateDirectConnection();
                StartConnection(conn);

                // Devices are always authenticated
                conn.Login(devTarget);
            }
            return conn;
        }

        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaListener:ProtocolID.
        /// </summary>
        /// <value></value>
        public override string ProtocolID
        {
            // WelmeRelClientDirect finds this listener by type name, not by this ID.
            get { return "WelmeRel"; }
        }

        #endregion
    }
}
