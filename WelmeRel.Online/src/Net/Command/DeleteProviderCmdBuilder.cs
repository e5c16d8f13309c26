/*
 * Builds the outgoing command sentence with one parameter, the provider ID as decimal text, under
 * a name a subclass may replace.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Command
{
	/// <summary>
	/// Builds the _DeleteProvider command.
	/// </summary>
	public class DeleteProviderCmdBuilder : FRCMD
	{
		public DeleteProviderCmdBuilder(int iProviderID) : this(iProviderID, "_DeleteProvider")
		{ }

		protected DeleteProviderCmdBuilder(int iProviderID, string strCommandName) : base(null, strCommandName, new string[] { iProviderID.ToString() })
		{ }
	}
}
