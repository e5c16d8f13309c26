using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class RobustelDriverTests
	{
		private const int ROBUSTEL_TCP_PORT = 8831;

		public RobustelDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The Robustel TCP listener, installed on Concox's default port 8821, is moved to a port of its own as the
		/// SiteAdmin listeners page does it (stop, update the listener row, start). A Robustel device names itself
		/// ($PRBID) and forwards an RMC sentence: the position is stored as the device's position. An unknown ID is
		/// refused and recorded as a failed login.
		/// </summary>
		[Fact]
		public void DeviceNamedByPrbidForwardsRmc()
		{
			int iListenerID = Convert.ToInt32(Group2Devices.Scalar("SELECT l.listener_id FROM listener l JOIN loadable_type t ON t.type_id = l.type_id WHERE t.type_name = ?",
				"WelmeRel.Robustel.RobustelTcpListener"));
			Group2Devices.Queue(new FRCMD(null, "_StopListener", iListenerID.ToString(CultureInfo.InvariantCulture)));
			Group2Devices.Queue(new UpdateListenerCmdBuilder(new NmeaListenerBag(iListenerID, false, "0.0.0.0", ROBUSTEL_TCP_PORT, 0, null)));
			Group2Devices.Queue(new StartListenerCmdBuilder(iListenerID));
			WelmeRel.Online.Directory.Device device = Group2Devices.Register("WelmeRel.Robustel.RobustelDeviceDefinition", "RB075001");

			DateTime dtNow = DateTime.UtcNow;
			string strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5928.9000,N,01804.5000,E,10.0,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			using (TcpClient client = new TcpClient("127.0.0.1", ROBUSTEL_TCP_PORT))
			{
				byte[] arrData = Encoding.ASCII.GetBytes("$PRBID,RB075001*" + Group2Devices.Checksum("$PRBID,RB075001") + "\r\n" +
					strRmc + "*" + Group2Devices.Checksum(strRmc) + "\r\n");
				client.GetStream().Write(arrData, 0, arrData.Length);
				Group2Devices.WaitForDevicePosition(device, 59.4817, 18.0750);
			}
			using (TcpClient client = new TcpClient("127.0.0.1", ROBUSTEL_TCP_PORT))
			{
				byte[] arrData = Encoding.ASCII.GetBytes("$PRBID,RB075999*" + Group2Devices.Checksum("$PRBID,RB075999") + "\r\n");
				client.GetStream().Write(arrData, 0, arrData.Length);
				Group2Devices.WaitForFailedLogin("Robustel", "tcp", "RB075999");
			}
		}
	}
}
