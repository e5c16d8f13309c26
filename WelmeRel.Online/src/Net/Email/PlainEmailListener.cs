/*
 * Listener for the Plain protocol over the email transport. On start it installs the plain email
 * protocol. For outgoing mail, the base EmailListener asks it for PlainEmailConnection objects
 * bound to a device's email address. Installing the type also enables it.
 */
using System.Linq;
using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Jayrock.Json;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Plain text email listener
    /// </summary>
    [Loadable(Installable = true, Description = "Plain text email listener")]
    public class PlainEmailListener : EmailListener
    {
        /// <summary>
        /// PlainEmailListener constructor
        /// </summary>
        public PlainEmailListener()
        {
        }

        /// <summary>
        /// Inherited from WelmeRel.Online.Net.EmailListener:OnStart
        /// </summary>
        protected override void OnStart()
        {
            // The protocol is built without a connection only so that InstallProtocol can be
            // called, and it is not kept.
            PlainEmailProtocol prot = new PlainEmailProtocol(null);
            prot.InstallProtocol();
            // The protocol is installed before the base start runs.
            base.OnStart();
        }
        #region EmailListener protected instace methods

        protected override EmailConnection CreateEmailConnection(string strEmail)
        {
            // The address passed in is the device's email, which the connection later uses as its
            // client address.
            return new PlainEmailConnection(strEmail);
        }
        #endregion

        #region INmeaListener Members

        /// <summary>
        /// Implements WelmeRel.Online.Net.NmeaListener:ProtocolID.
        /// </summary>
        /// <value></value>
        public override string ProtocolID
        {
            // The base IsCompatible compares this, ignoring case, with the protocol of the device
            // found by the message's address.
            get { return "Plain"; }
        }

        #endregion

        #region MarshalDirectory Members
        /// <summary>
        /// Marshal directory 
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(LoadableType typeInfo)
        {
            // Enabled is set before base installation, so a freshly installed listener is active.
            Enabled = true;
            base.Install(typeInfo);
        }
        #endregion

    }
}
