using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Sends reporting commands to the server service (as the system user over the WelmeRel
	/// protocol), from the web sites and from the service itself.
	/// </summary>
	public static class ReportingCommandSender
	{
		public static GenericCmd Send(FRCMD cmd)
		{
			WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.NmeaPort());
			client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			try
			{
				return client.CmdToServer(cmd);
			}
			finally
			{
				client.Disconnect();
			}
		}
	}
}
