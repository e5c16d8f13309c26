using WelmeRel.Client;
using Privitix.Message;
using WelmeRel.Online.Message;
using Privitix.Collections;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using WelmeRel.Online.Net;
using NLog;
using Privitix.Nmea;
using Privitix.Threading;
using WelmeRel.Online.Command;
using Ionic.Zip;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Plain text email protocol.
    /// </summary>
    public class PlainEmailProtocol : PlainProtocol
    {
        /// <summary>
        /// Constructor for the protocol.
        /// </summary>
        /// <param name="conn">The paired connection</param>
        public PlainEmailProtocol(NmeaConnection conn) : base( conn )
        {
        }
    }
}
