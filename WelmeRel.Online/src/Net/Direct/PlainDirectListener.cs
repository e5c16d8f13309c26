using System.Linq;
using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Direct listener that handles plain text messages
    /// </summary>
    [Loadable(Installable = true, Description = "Plain text direct listener")]
    public class PlainDirectListener : DirectListener
    {
        #region INmeaListener Members

        /// <summary>
        /// Returns the protocol ID that this listener handles
        /// </summary>
        public override string ProtocolID
        {
            // Must match the device ProtocolID for WelmeRelClientDirect to find this listener.
            get { return "Plain"; }
        }
        #endregion

        public override DirectConnection CreateDirectConnection()
        {
            return new PlainDirectConnection();
        }

        public override void Install(LoadableType typeInfo)
        {
            // Set before base.Install so the listener is installed already enabled.
            Enabled = true;
            base.Install(typeInfo);
        }

        /// <summary>
        /// Inherited from WelmeRel.Online.Net.DirectListener:OnStart
        /// </summary>
        protected override void OnStart()
        {
            // Registers the Plain protocol; the null connection means this instance is used only
            // for installation.
            PlainDirectProtocol prot = new PlainDirectProtocol(null);
            prot.InstallProtocol();
            base.OnStart();
        }
    }
}
