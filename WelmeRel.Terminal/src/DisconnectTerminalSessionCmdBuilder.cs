/*
 * Builds a _DisconnectTerminalSession command that carries the session ID in a single FRVAL
 * sentence named TerminalSessionID.
 */
using Privitix.Nmea;
using WelmeRel.Online;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Command;

namespace WelmeRel.Terminal
{
	public class DisconnectTerminalSessionCmdBuilder : FRCMD
	{
		public DisconnectTerminalSessionCmdBuilder(long lngID)
			: base(null, "_DisconnectTerminalSession", 0)
		{
			base.AddSentence(new FRVAL("TerminalSessionID", lngID.ToString()));
		}
	}
}
