/*
 * Builds a _SelectTerminalMessages command with one FRVAL sentence. The sentence is named by
 * strType, and the executor acts on the names TerminalSessionID and DeviceID.
 */
using Privitix.Nmea;
using WelmeRel.Online;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Command;

namespace WelmeRel.Terminal
{
	public class SelectTerminalMessagesCmdBuilder : FRCMD
	{
		public SelectTerminalMessagesCmdBuilder(long lngID, string strType)
			: base(null, "_SelectTerminalMessages", 0)
		{
			base.AddSentence(new FRVAL(strType, lngID.ToString()));
		}
	}
}
