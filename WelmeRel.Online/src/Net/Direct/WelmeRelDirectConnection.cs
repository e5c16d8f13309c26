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
    /// WelmeRel Direct connection
    /// </summary>
    public class WelmeRelDirectConnection : DirectConnection
    {
        /// <summary>
        /// Overrides NmeaConnection:CreateProtocol
        /// </summary>
        /// <returns></returns>
        protected override Protocol CreateProtocol()
        {
            // The command connection always uses the WelmeRel protocol.
            return new WelmeRelDirectProtocol(this);
        }
        /// <summary>
        /// Overrides NmeaConnection:TrustedConnection
        /// </summary>
        public override bool TrustedConnection
        {
            get
            {
                // Connections from this type are treated as trusted; they are created only within
                // the process.
                return true;
            }
        }
    }
}
