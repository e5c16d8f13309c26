using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Template;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Command;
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
		/// A command queued for a connected device as the web parts queue it (a routed $FRCMD over a trusted
		/// connection to TCP 30175) is sent over the device's connection; the device's $FRRET acknowledges it, and the
		/// queue status that the web parts ask for with the system command _CmdQueueStatus is Delivered. So is a template
		/// command once the device's answer matches its acknowledge pattern. A command for a device that does not exist
		/// is refused.
		/// </summary>
		[Fact]
		public void QueuedCommandIsSentToTheDeviceAndAcknowledged()
		{
			GateUser user = DeviceUser.User;
			NetworkStream stream;
			using (GatewayClient.Login(DeviceUser.USERNAME, DeviceUser.PASSWORD, out stream))
			{
				int iDeviceID = Convert.ToInt32(GatewayClient.Scalar("SELECT device_id FROM device WHERE owner_id = ? AND protocol_id = 'WelmeRel'", user.ID));

				GatewayClient.Trusted(user, new TemplateCmdBuilder("_PollPosition", Route(iDeviceID)));
				Assert.Equal("_PollPosition", new FRCMD(GatewayClient.Receive(stream)).Command);
				Sentence pos = new FRPOS(new Position(18.07, 59.33), new Velocity(0, 0), DateTime.UtcNow, null).ToSentence();
				GatewayClient.Send(stream, new FRRET(null, "_PollPosition", pos[1], pos[2], pos[3], pos[4], pos[5], pos[6], pos[7], pos[8], pos[9], "1").ToSentence());
				Assert.Equal("Delivered", Status(iDeviceID, "_PollPosition"));

				// A template command saved as SiteAdmin's command editor saves it: the step, the command in the device's
				// definition, and the gateway's command cache cleared.
				TemplateCmdStepBag horn = TemplateCmdStepBag.Create("WelmeRel").CommandName("Horn").Template("HORN ON").Transport(new[] { "tcp" }).AckRegex("HORN,OK");
				new TemplateCmdWriter().UpdateTemplate(horn);
				// Steps read before a count on the same reader are still the command's steps.
				TemplateCmdReader stepReader = new TemplateCmdReader();
				IEnumerable<TemplateCmdStepBag> steps = stepReader.GetSteps(horn.CommandID);
				Assert.Equal(1, stepReader.GetStepCount(horn.CommandID));
				Assert.Equal("HORN ON", new List<TemplateCmdStepBag>(steps)[0].Template);
				Device dev = new Device();
				dev.LoadByID(iDeviceID);
				dev.DeviceDefinition.RegisterCustomCommand(new GateCmdReader().GetByCommandID(horn.CommandID), horn.Transport);
				GatewayClient.Trusted(new SystemUser(), new Cache(new GateCmdReader(), ICacheAction.Clear, null));
				GatewayClient.Trusted(user, new TemplateCmdBuilder("Horn", Route(iDeviceID)));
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
				GatewayClient.Send(stream, ack.ToSentence());
				Assert.Equal("Delivered", Status(iDeviceID, "Horn"));
				// A doubled bracket in a template is one literal bracket.
				Assert.Equal("[1]", Encoding.ASCII.GetString(TemplateParserHex.GetBytes("[[1]]")));

				Assert.Throws<GateCommandException>(() => GatewayClient.Trusted(user, new TemplateCmdBuilder("_PollPosition", Route(987654))));
			}
		}

		/// <summary>
		/// A user without edit rights on the owner of a connected device is refused its removal (_RemoveDevice), and
		/// the device stays connected. The refusal reaches the client as the server's error or, when the server closes the
		/// connection first, as a lost connection.
		/// </summary>
		[Fact]
		public void RefusedRemovalKeepsTheDeviceConnected()
		{
			GateUser user = DeviceUser.User;
			GateUser other = new GateUser();
			other.Username = "norights" + Guid.NewGuid().ToString("N").Substring(0, 6);
			other.Password = "NoRights1";
			other.Update();
			NetworkStream stream;
			using (GatewayClient.Login(DeviceUser.USERNAME, DeviceUser.PASSWORD, out stream))
			{
				Device device = new Device();
				device.LoadByID(Convert.ToInt32(GatewayClient.Scalar("SELECT device_id FROM device WHERE owner_id = ? AND protocol_id = 'WelmeRel'", user.ID)));
				using (Privitix.Directory.AuthenticationManager.SwitchUser(other, DeviceUser.Application.ID))
				{
					Assert.ThrowsAny<GateException>(() => WelmeRel.Online.Net.Tcp.WelmeRelClientTrust.Execute(new RemoveDeviceCmdBuilder(device.ID)));
				}
				Assert.NotEmpty(NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetIncomingConnections(device));
			}
		}

		private static ROUTE Route(int iDeviceID)
		{
			return new ROUTE("device", iDeviceID.ToString(), null, DeviceUser.Application.ID);
		}

		/// <summary>
		/// The status of the device's latest command, as the web parts ask for it (_CmdQueueStatus as SYSTEM), once it
		/// is the given command's and delivered, or after 10 s.
		/// </summary>
		private static string Status(int iDeviceID, string strCommand)
		{
			GenericCmd status = null;
			for (int i = 0; i < 40 && (status == null || status.GetValue("Command") != strCommand || status.GetValue("Status") != "Delivered"); i++)
			{
				Thread.Sleep(250);
				status = GatewayClient.Trusted(new SystemUser(), new CmdQueueStatusCmdBuilder("device", iDeviceID, true));
			}
			return status.GetValue("Status");
		}
	}
}
