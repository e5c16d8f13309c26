/*
 * Builds an _AddLicense command with NMEA parameters that carries the license XML as a single
 * FRVAL sentence named "xml".
 */
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.License;

namespace WelmeRel.Online.License.Command
{
	public sealed class AddLicenseCmdBuilder : FRCMD
	{
		public AddLicenseCmdBuilder(string xml)
			: base("_AddLicense", ParameterType.Nmea)
		{
			this.AddSentence(new FRVAL("xml", xml));
		}
	}
}
