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

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Plain text protocol for the Direct transport.
    /// </summary>
    public class PlainDirectProtocol : PlainProtocol
    {
        /// <summary>
        /// Constructor for the protocol.
        /// </summary>
        /// <param name="conn">The paired connection</param>
        public PlainDirectProtocol(NmeaConnection conn) : base( conn )
        {
        }
    }
}
