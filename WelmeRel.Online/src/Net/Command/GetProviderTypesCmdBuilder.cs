/*
 * Builds the outgoing request for provider types, passing the kind's enum name as its parameter.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Command
{
	public class GetProviderTypesCmdBuilder : FRCMD
	{
		public GetProviderTypesCmdBuilder(ProviderKind pKind) : base(null, "_GetProviderTypes", pKind.ToString())
		{
		}
	}
}
