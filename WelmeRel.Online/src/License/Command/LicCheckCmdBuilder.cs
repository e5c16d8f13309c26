/*
 * Collects FRROW rows into a _LicCheck command with NMEA parameters. LicenseManager fills it with
 * server, user, license, device, package and framework rows before it is sent.
 */
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.License;

namespace WelmeRel.Online.License.Command
{
	class LicCheckCmdBuilder : FRCMD
	{
		//
		// Constructors
		//
		internal LicCheckCmdBuilder()
			: base("_LicCheck", ParameterType.Nmea)
		{
		}

		//
		// Methods
		//
		internal void AddRow(FRROW row)
		{
			AddSentence(row);
		}
	}
}
