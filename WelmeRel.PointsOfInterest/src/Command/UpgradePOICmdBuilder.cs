/*
 * Builds the _UpgradePOI Nmea command, which carries FromVersion and ToVersion values and is
 * routed over tcp to the device named _BACKGROUND that the command user owns.
 */
using Privitix;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Nmea;
using WelmeRel.Online;
using WelmeRel.Online.Directory;

namespace WelmeRel.PointsOfInterest.Command
{
	public class UpgradePOICmdBuilder : FRCMD
	{
		public UpgradePOICmdBuilder(string from, string to) :
			base(null, "_UpgradePOI", ParameterType.Nmea, 0, null)
		{
			GateUser user = new GateUser();
			user.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);

			Device dev = new Device();
			dev.LoadByNameAndOwner("_BACKGROUND", user);

			// The route needs the device's numeric ID as a string, so the device must be loaded
			// before this line.
			SetRoute( new ROUTE("device", dev.ID.ToString(), "tcp") );

			AddSentence(new FRVAL("FromVersion", from));
			AddSentence(new FRVAL("ToVersion", to));
		}
	}
}
