using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using NLog;
using WelmeRel.Client;
using Privitix.Nmea;
using Privitix.Directory;
using NLog.Targets;
using Privitix.Nmea.Command;

namespace WelmeRel.Online.Net.Tcp
{
    /// <summary>
    /// Establish a trusted client connection locally to the service.
    /// </summary>
    public class WelmeRelClientTrust : WelmeRelClientCmd
	{
		/// <summary>
		/// Both address and port come from the server capabilities, so the client reaches this
		/// host's own NMEA service.
		/// </summary>
		public WelmeRelClientTrust():base(Configuration.ServerCapabilities.ServiceAddress(), Configuration.ServerCapabilities.NmeaPort())
		{
		}

		public void ConnectTrusted()
		{
			// The "TRUST" domain with a null password; the receiving connection takes the trusted
			// path only when client and server addresses match.
			base.Connect("TRUST", Session.CurrentSession.User.Username, null, Session.CurrentSession.ApplicationID);
		}

        /// <summary>
        /// Creates a thrusted client connection locally and send the command to device.
        /// </summary>
        /// <param name="cmd"></param>
        public static void Execute(FRCMD cmd)
        {
            WelmeRelClientTrust trust = new WelmeRelClientTrust();
            // Connect runs before the try, so a failed connect leaves nothing to disconnect.
            trust.ConnectTrusted();
            try
            {
                trust.CmdToServer(cmd);
            }
            finally
            {
                // Runs even when the command throws, so the socket is never left open.
                trust.Disconnect();
            }
        }

        /// <summary>
        /// Creates a thrusted client connection locally and send the command to device.
        /// </summary>
        /// <param name="cmd"></param>
        public static void Execute(FRCMD cmd, out GenericCmd response)
        {
            WelmeRelClientTrust trust = new WelmeRelClientTrust();
            trust.ConnectTrusted();
            try
            {
                response = trust.CmdToServer(cmd);
            }
            finally
            {
                trust.Disconnect();
            }
        }
    }
}
