using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Online;
using WelmeRel.Online.Directory;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Route of reporting commands that the service executes itself: the command device of the
	/// command user, over TCP.
	/// </summary>
	internal static class ReportingCommandRoute
	{
		public static ROUTE Create()
		{
			GateUser user = new GateUser();
			user.LoadByUsername(User.CMD_USERNAME);
			Device device = new Device();
			device.LoadByNameAndOwner("_CMDDEVICE", user);
			return new ROUTE("device", device.ID.ToString(), "tcp");
		}
	}
}
