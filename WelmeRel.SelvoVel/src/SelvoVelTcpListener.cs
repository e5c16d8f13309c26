/*
 * Loadable TCP listener for SelvoVel. On start it installs the protocol before going online. It
 * wraps each accepted socket in a SelvoVelTcpConnection. On install it registers itself as enabled
 * on port 6082.
 */
using System.Net.Sockets;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Message;

namespace WelmeRel.SelvoVel
{
    [LoadableAttribute(Installable = true, Description = "SelvoVel Protocol over TCP/IP")]
    public class SelvoVelTcpListener : TcpNmeaListener
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void OnStart()
        {
            // install protocols first
            SelvoVelProtocol protSelvoVel = new SelvoVelProtocol(null);
            // Built with no connection, this protocol instance serves only to install the protocol
            // before the listener goes online.
            protSelvoVel.InstallProtocol();

            // notify process that we're online
            base.OnStart();
        }

        /// <summary>
        /// Each accepted socket gets its own connection, and that connection gets its own protocol
        /// instance with separate parser state.
        /// </summary>
        protected override TcpConnection CreateTcpConnection(Socket socket)
        {
            return new SelvoVelTcpConnection(socket);
        }
                
        #region ILoadable Members

        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // register our default port
            ServerPort = 6082; // SelvoVel
            // The port and Enabled are both assigned before base.Install runs.
            Enabled = true;
            // then do the registration
            base.Install(typeInfo);            
        }

        public override string ProtocolID
        {
            get { return "SelvoVel"; }
        }

        #endregion
    }
}
