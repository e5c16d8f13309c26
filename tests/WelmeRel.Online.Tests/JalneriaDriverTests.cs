using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Privitix.Directory;
using WelmeRel.Directory.Service;
using WelmeRel.Jalneria;
using WelmeRel.Online.Directory;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class JalneriaDriverTests
	{
		private const string IMEI = "356000000054007";

		public JalneriaDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A Meitrack MVT600 sends a generation-two AAA report with the low battery event (17) to the Jalneria TCP
		/// listener (8500): it is logged in by its IMEI and the position is stored with the low battery flag its
		/// definition maps. A chat text (006's _SendChatText) sent as the site's Command service sends it
		/// (CommandFacade.ExecuteOutgoingCommandWithArgs: the arguments as $FRVAL lines) arrives as
		/// "@@A..,IMEI,C13,popup,E,text*hh"; the device's "C13,OK" completes it. A report over UDP is stored too.
		/// </summary>
		[Fact]
		public void Mvt600ReportStoredAndChatTextSent()
		{
			Device device = TemplateMapperDevices.Register("WelmeRel.Jalneria.MVT600DeviceDefinition", IMEI);
			// The TCP report a second before the UDP one, neither in the future of the owner's later positions.
			string strTime = DateTime.UtcNow.AddSeconds(-1).ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
			using (TcpClient client = new TcpClient("127.0.0.1", 8500))
			{
				NetworkStream stream = client.GetStream();
				Send(stream, "AAA,17,59.495000,18.095000," + strTime + ",A,8,20,36,90,1.0,50,1000,500,240|1|0A1B|00C2,0000,000|000|000|2A0|4E0");
				string strPoint = TemplateMapperDevices.WaitForPosition(59.4950, 18.0950);
				Assert.Equal("1", TemplateMapperDevices.Field(strPoint, "WelmeRel", "Low Battery"));

				Assert.Equal("OK", new Facade().ExecuteOutgoingCommandWithArgs(DeviceUser.Application.ID, device.ID, "_SendChatText(Text=Hello there,Popup=1)"));
				string strCommand = Frame("@@", "C13,1,E,Hello there");
				Assert.EndsWith(strCommand, TemplateMapperDevices.ReadUntil(stream, strCommand));
				Send(stream, "C13,OK");
				TemplateMapperDevices.WaitForCommandDelivered(device.ID, "_SendChatText");
			}
			// A report as a datagram to the Jalneria UDP listener, which finds the device's connection by the IMEI.
			using (UdpClient client = new UdpClient())
			{
				strTime = DateTime.UtcNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
				byte[] arrData = Encoding.ASCII.GetBytes(Frame("$$", "AAA,35,59.515000,18.095000," + strTime + ",A,8,20,36,90,1.0,50,1000,500,240|1|0A1B|00C2,0000,000|000|000|2A0|4E0"));
				client.Send(arrData, arrData.Length, "127.0.0.1", 8500);
				TemplateMapperDevices.WaitForDevicePosition(device, 59.5150, 18.0950);
			}
		}

		/// <summary>
		/// A VT310 (legacy protocol: "$$" frames of length, BCD ID, command, data and CRC-CCITT, built here with the
		/// driver's own JalneriaTcpBuilder) logs in (0x5000, answered by the 0x4000 acknowledge) and sends a position
		/// report (0x9955, RMC text with its status fields): the position is stored. A _ReadLog queued for it arrives as
		/// an "@@" frame of command 0x9016; its logged-data reply with no waypoints left completes it.
		/// </summary>
		[Fact]
		public void LegacyLoginReportAndReadLog()
		{
			const string ID = "35600000005460";
			Device device = TemplateMapperDevices.Register("WelmeRel.Jalneria.VT310DeviceDefinition", ID);
			DateTime dtNow = DateTime.UtcNow;
			string strRmc = dtNow.ToString("HHmmss", CultureInfo.InvariantCulture) + ".000,A,5930.3000,N,01806.3000,E,0.00,90," +
				dtNow.ToString("ddMMyy", CultureInfo.InvariantCulture) + ",,*00|1.0|50|0000|0100,0200||14|000003E8";
			using (TcpClient client = new TcpClient("127.0.0.1", 8500))
			{
				NetworkStream stream = client.GetStream();
				SendLegacy(stream, ID, 0x5000, new byte[0]);
				byte[] arrAck = Legacy("@@", ID, 0x4000, new byte[] { 1 });
				Assert.Equal(arrAck, TemplateMapperDevices.Latin1.GetBytes(TemplateMapperDevices.ReadUntil(stream, "\r\n")));
				SendLegacy(stream, ID, 0x9955, Encoding.ASCII.GetBytes(strRmc));
				TemplateMapperDevices.WaitForPosition(59.5050, 18.1050);

				TemplateMapperDevices.Queue(new DeviceRoutedCmd(device.ID, "tcp", "_ReadLog"));
				byte[] arrRequest = TemplateMapperDevices.Latin1.GetBytes(TemplateMapperDevices.ReadUntil(stream, "\r\n"));
				Assert.Equal(Legacy("@@", ID, 0x9016, new byte[0]).Length + 4, arrRequest.Length);
				Assert.Equal(new byte[] { (byte)'@', (byte)'@', 0x00, 0x15, 0x35, 0x60, 0x00, 0x00, 0x00, 0x54, 0x60, 0x90, 0x16 }, arrRequest.Take(13).ToArray());
				byte[] arrLogged = new byte[] { 0x2A, 0x00, 0x00, 0x00, 0x00, 0x00 }.Concat(Encoding.ASCII.GetBytes(strRmc)).ToArray();
				SendLegacy(stream, ID, 0x9016, arrLogged);
				TemplateMapperDevices.WaitForCommandDelivered(device.ID, "_ReadLog");
			}
		}

		/// <summary>The site's command facade in a session of the device user in his application.</summary>
		private class Facade : CommandFacade
		{
			private readonly Session m_session = new AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", DeviceUser.Application.ID);

			protected override int GetSessionID
			{
				get { return m_session.ID; }
			}
		}

		private static void SendLegacy(NetworkStream stream, string strID, int iCommand, byte[] arrData)
		{
			byte[] arrFrame = Legacy("$$", strID, iCommand, arrData);
			stream.Write(arrFrame, 0, arrFrame.Length);
		}

		private static byte[] Legacy(string strPrefix, string strID, int iCommand, byte[] arrData)
		{
			JalneriaTcpBuilder builder = new JalneriaTcpBuilder();
			builder.SetPrefix(strPrefix);
			builder.SetID(strID);
			builder.SetCommand(iCommand);
			foreach (byte b in arrData)
			{
				builder.AddData(b);
			}
			return builder.ToByteArray();
		}

		private static void Send(NetworkStream stream, string strData)
		{
			byte[] arrData = Encoding.ASCII.GetBytes(Frame("$$", strData));
			stream.Write(arrData, 0, arrData.Length);
		}

		/// <summary>
		/// "$$" (from the device) or "@@" (to it), package flag A, the length from the first comma to the final LF,
		/// ",IMEI,", the data, '*', the low byte of the sum of all bytes up to '*' in hex, CR LF.
		/// </summary>
		private static string Frame(string strStart, string strData)
		{
			string strBody = "," + IMEI + "," + strData + "*";
			string strFrame = strStart + "A" + (strBody.Length + 4).ToString(CultureInfo.InvariantCulture) + strBody;
			int iSum = 0;
			foreach (char c in strFrame)
			{
				iSum += c;
			}
			return strFrame + (iSum & 0xFF).ToString("X2") + "\r\n";
		}
	}
}
