/*
 * Builds a _RemoveDevice command that carries the device id in one FRVAL named iDeviceID, the name
 * RemoveDeviceCmdExe matches.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// Summary description for RemoveDeviceCmdBuilder.
	/// </summary>
	public class RemoveDeviceCmdBuilder : FRCMD
	{
		public RemoveDeviceCmdBuilder(int iDeviceId): base( null, "_RemoveDevice", ParameterType.Nmea, 0, null)
		{
			FRVAL frVal = new FRVAL( "iDeviceID", iDeviceId );
			this.AddSentence( frVal.ToSentence() );
		}
	}
}
