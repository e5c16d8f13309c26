/*
 * Base for commands that only trusted connections may run. Init checks the connection's
 * TrustedConnection flag and throws AuthorizationException before base initialisation, so an
 * untrusted connection never gets an initialised system command.
 */
using WelmeRel.Online.Message;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using Privitix.Geo;

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// The class for all commands issued by a system.
    /// </summary>
    public abstract class SystemCmd : IncomingCmd
    {
        internal override void Init(NmeaConnection conn, CmdBase frcmd)
        {
            if (!conn.TrustedConnection)            
                throw new AuthorizationException(string.Format("Only Trusted Connections are allowed to execute Command = {0}", this));
            
            base.Init(conn, frcmd);
        }
    }
}
