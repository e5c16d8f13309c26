using System;
using System.Net.Sockets;
using System.Text;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Template;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Tcp;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class DeviceCommandTests
	{
		public DeviceCommandTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// G5: a command queued for a connected device as the web parts queue it (a routed $FRCMD over a trusted
		/// connection to TCP 30175) is sent over the device's connection; the device's $FRRET acknowledges it, and the
		/// queue status that the web parts ask for with the system command _CmdQueueStatus is Delivered. So is a template
		/// command once the device's answer matches its acknowledge pattern. A command for a device that does not exist
		/// is refused.
		/// </summary>
		[Fact]
		public void QueuedCommandIsSentToTheDeviceAndAcknowledged()
		{
			GateUser user = DeviceUser.User;
			using (TcpClient device = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = device.GetStream();
				stream.ReadTimeout = 20000;
				Send(stream, new FRLIN(null, DeviceUser.USERNAME, DeviceUser.PASSWORD).ToSentence());
				Assert.True(FRSES.IsFRSES(Receive(stream)));
				int iDeviceID = Convert.ToInt32(GatewayFixture.Scalar("SELECT device_id FROM device WHERE owner_id = " + user.ID));

				Trusted(user, new TemplateCmdBuilder("_PollPosition", Route(iDeviceID)));
				FRCMD cmd = new FRCMD(Receive(stream));
				Assert.Equal("_PollPosition", cmd.Command);
				Sentence pos = new FRPOS(new Position(18.07, 59.33), new Velocity(0, 0), DateTime.UtcNow, null).ToSentence();
				Send(stream, new FRRET(null, "_PollPosition", pos[1], pos[2], pos[3], pos[4], pos[5], pos[6], pos[7], pos[8], pos[9], "1").ToSentence());

				GenericCmd status = null;
				for (int i = 0; i < 40 && (status == null || status.GetValue("Status") != "Delivered"); i++)
				{
					System.Threading.Thread.Sleep(250);
					status = Trusted(new SystemUser(), new CmdQueueStatusCmdBuilder("device", iDeviceID, true));
				}
				Assert.Equal("_PollPosition", status.GetValue("Command"));
				Assert.Equal("Delivered", status.GetValue("Status"));

				// A template command (text steps of a device definition's command editor) with an acknowledge pattern.
				// Saved as SiteAdmin's command editor saves it: the step, the command in the device's definition, and the
				// gateway's command cache cleared.
				TemplateCmdStepBag horn = TemplateCmdStepBag.Create("WelmeRel").CommandName("Horn").Template("HORN ON").Transport(new[] { "tcp" }).AckRegex("HORN,OK");
				new TemplateCmdWriter().UpdateTemplate(horn);
				Device dev = new Device();
				dev.LoadByID(iDeviceID);
				dev.DeviceDefinition.RegisterCustomCommand(new GateCmdReader().GetByCommandID(horn.CommandID), horn.Transport);
				Trusted(new SystemUser(), new Cache(new GateCmdReader(), ICacheAction.Clear, null));
				Trusted(user, new TemplateCmdBuilder("Horn", Route(iDeviceID)));
				StringBuilder horned = new StringBuilder();
				while (!horned.ToString().Contains("HORN ON"))
				{
					int iByte = stream.ReadByte();
					Assert.True(iByte >= 0, "The server closed the connection");
					horned.Append((char)iByte);
				}
				SentenceBuilder ack = new SentenceBuilder();
				ack.SetCommand("$HORN");
				ack.SetField(1, "OK");
				Send(stream, ack.ToSentence());
				for (int i = 0; i < 40 && (status.GetValue("Command") != "Horn" || status.GetValue("Status") != "Delivered"); i++)
				{
					System.Threading.Thread.Sleep(250);
					status = Trusted(new SystemUser(), new CmdQueueStatusCmdBuilder("device", iDeviceID, true));
				}
				Assert.Equal("Delivered", status.GetValue("Status"));

				Assert.Throws<GateCommandException>(() => Trusted(user, new TemplateCmdBuilder("_PollPosition", Route(987654))));
			}
		}

		private static ROUTE Route(int iDeviceID)
		{
			return new ROUTE("device", iDeviceID.ToString(), null, DeviceUser.Application.ID);
		}

		internal static GenericCmd Trusted(GateUser user, FRCMD cmd)
		{
			GenericCmd response;
			using (AuthenticationManager.SwitchUser(user))
			{
				WelmeRelClientTrust.Execute(cmd, out response);
			}
			return response;
		}

		internal static void Send(NetworkStream stream, Sentence sentence)
		{
			byte[] arrData = sentence.ToByteArray();
			stream.Write(arrData, 0, arrData.Length);
		}

		internal static Sentence Receive(NetworkStream stream)
		{
			Parser parser = new Parser();
			byte[] arrBuffer = new byte[1];
			Sentence sentence;
			while ((sentence = parser.NextSentence()) == null)
			{
				Assert.True(stream.Read(arrBuffer, 0, 1) > 0, "The server closed the connection");
				parser.Write(arrBuffer, 0, 1);
			}
			return sentence;
		}
	}
}
