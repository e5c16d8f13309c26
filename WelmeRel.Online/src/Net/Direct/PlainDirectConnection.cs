/*
 * Binds the direct transport to the plain text protocol. The connection keeps all of
 * DirectConnection's behaviour and only chooses, through CreateProtocol, which protocol object
 * handles its data.
 */
using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Message;
using Privitix.Directory;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Jayrock.Json;
using WelmeRel.Online.Net.Providers;
using Privitix.Mail;
using Ionic.Zip;

namespace WelmeRel.Online.Net.Direct
{
    /// <summary>
    /// Plain text direct connection
    /// </summary>
    public class PlainDirectConnection : DirectConnection
    {
        /// <summary>
        /// Implements WelmeRel.Online.Net.Nmea.NmeaConnection:CreateProtocol
        /// </summary>
        /// <returns></returns>
        protected override Protocol CreateProtocol()
        {
            // Each connection gets its own protocol instance, paired with it.
            return new PlainDirectProtocol(this);
        }
    }
}
