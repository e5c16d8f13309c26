using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class RobustelDriverTests
	{
		public RobustelDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A Robustel device names itself ($PRBID) to the Robustel TCP listener (moved off Concox's port by the fixture,
		/// as SiteAdmin's listeners page moves one) and forwards an RMC sentence: the position is stored as the device's
		/// position. An unknown ID is refused and recorded as a failed login.
		/// </summary>
		[Fact]
		public void DeviceNamedByPrbidForwardsRmc()
		{
			WelmeRel.Online.Directory.Device device = TemplateMapperDevices.Register("WelmeRel.Robustel.RobustelDeviceDefinition", "RB075001");

			DateTime dtNow = DateTime.UtcNow;
			string strRmc = "$GPRMC," + dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".00,A,5928.9000,N,01804.5000,E,10.0,90.0," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,,A";
			using (TcpClient client = new TcpClient("127.0.0.1", GatewayFixture.ROBUSTEL_PORT))
			{
				byte[] arrData = Encoding.ASCII.GetBytes("$PRBID,RB075001*" + TemplateMapperDevices.Checksum("$PRBID,RB075001") + "\r\n" +
					strRmc + "*" + TemplateMapperDevices.Checksum(strRmc) + "\r\n");
				client.GetStream().Write(arrData, 0, arrData.Length);
				TemplateMapperDevices.WaitForDevicePosition(device, 59.4817, 18.0750);
			}
			using (TcpClient client = new TcpClient("127.0.0.1", GatewayFixture.ROBUSTEL_PORT))
			{
				byte[] arrData = Encoding.ASCII.GetBytes("$PRBID,RB075999*" + TemplateMapperDevices.Checksum("$PRBID,RB075999") + "\r\n");
				client.GetStream().Write(arrData, 0, arrData.Length);
				TemplateMapperDevices.WaitForFailedLogin("Robustel", "tcp", "RB075999");
			}
		}
	}
}
