using WelmeRel.Client;
using Privitix.Message;
using WelmeRel.Online.Message;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using WelmeRel.Online.Net;
using NLog;
using Privitix.Nmea;
using Privitix.Threading;
using WelmeRel.Online.Command;
using Privitix.Profiling;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// WelmeRel Direct protocol implementation.
    /// </summary>
    public class WelmeRelDirectProtocol : WelmeRelProtocol
    {
        /// <summary>
        /// WelmeRelDirectProtocol constructor
        /// </summary>
        /// <param name="conn"></param>
        public WelmeRelDirectProtocol(NmeaConnection conn) : base(conn)
        {
        }

        /// <summary>
        /// Implements WelmeRel.Online.Net.Protocol:TranslateToDevice
        /// </summary>
        /// <param name="sentence"></param>
        public override void TranslateToDevice(Sentence sentence)
        {
            if (sentence != null)
            {
                // Null sentences are dropped; others go to the connection as raw bytes.
                NmeaConnection.ProtocolToDevice(sentence.ToByteArray());
            }
        }

        protected override bool ThrowCommandErrors
        {
            // Callers such as CmdToServer rely on errors coming back as exceptions.
            get
            {
                // This is an internal connection. Should throw command exceptions.
                return true;
            }
        }
    }
}
