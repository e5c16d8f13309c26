using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Privitix.Geo;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class PushChannelTests
	{
		public PushChannelTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A client of each channel, the event stream (/comWelmeRel/sse/) and long polling
		/// (/comWelmeRel/longpoll/), opens a connection in its session, subscribes to the users' dynamic data, and
		/// receives the position that the user's device then reports; opening one without a session is refused (401).
		/// </summary>
		[Fact]
		public void PositionUpdateIsPushedOverSseAndLongPoll()
		{
			string strQuery = "?aid=" + DeviceUser.Application.ID + "&sid=" + Uri.EscapeDataString(ServiceRpc.Cookie);

			HttpWebRequest sse = (HttpWebRequest)WebRequest.Create(ServiceRpc.Url("sse/open" + strQuery));
			sse.Timeout = 30000;
			using (WebResponse sseResponse = sse.GetResponse())
			using (StreamReader sseReader = new StreamReader(sseResponse.GetResponseStream()))
			{
				string strSseCid = ConnectionID(sseReader.ReadLine());
				Get("sse/subscribe/Users_UserDynamicData" + strQuery + "&cid=" + strSseCid + "&hid=1");

				string strPollCid = ConnectionID(Get("longpoll/open" + strQuery));
				Get("longpoll/subscribe/Users_UserDynamicData" + strQuery + "&cid=" + strPollCid + "&hid=2");
				Task<string> poll = Task.Run(() => Get("longpoll/open" + strQuery + "&cid=" + strPollCid));

				HttpDeviceInputTests.Report(DeviceUser.PASSWORD, new Position(10.7522, 59.9139, 20), DateTime.UtcNow);

				Assert.Contains("59.9139", poll.Result);
				string strEvent;
				while ((strEvent = sseReader.ReadLine()) != null && !strEvent.Contains("59.9139"))
				{
				}
				Assert.NotNull(strEvent);
			}

			WebException refused = Assert.Throws<WebException>(() => Get("longpoll/open?aid=" + DeviceUser.Application.ID));
			Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
		}

		/// <summary>
		/// The store of the users' dynamic data merges an update of a property or an attribute that it holds as null:
		/// the new value is pushed.
		/// </summary>
		[Fact]
		public void PropertyStoredAsNullTakesTheUpdatedValue()
		{
			Directory.Net.UserDataStore store = Directory.Net.UserDataStore.GetInstance();
			DateTime dtUtc = DateTime.UtcNow;
			Directory.Net.UserDynamicDataPushBag stored = new Directory.Net.UserDynamicDataPushBag(54321) { TrackPoint = new TrackPoint(new Position(1, 1), new Velocity(0, 0), dtUtc, true) };
			stored.AddProperty("driver", null);
			stored.Attributes["MarkerColor"] = new Privitix.Directory.Attribute<string>("MarkerColor", null);
			store.UpdateDynamicData(stored);
			Directory.Net.UserDynamicDataPushBag update = new Directory.Net.UserDynamicDataPushBag(54321) { TrackPoint = new TrackPoint(new Position(1, 1), new Velocity(0, 0), dtUtc.AddSeconds(1), true) };
			update.AddProperty("driver", "Anna");
			update.Attributes["MarkerColor"] = new Privitix.Directory.Attribute<string>("MarkerColor", "FF0000");
			Directory.Net.UserDynamicDataPushBag pushed = store.UpdateDynamicData(update);
			Assert.Equal("Anna", pushed.Properties["driver"]);
			Assert.Equal("FF0000", pushed.Attributes["MarkerColor"].ValueToObject);
		}

		internal static string ConnectionID(string strPacket)
		{
			return Regex.Match(strPacket, "\"ConnId\":\"(\\d+)\"").Groups[1].Value;
		}

		internal static string Get(string strPath)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServiceRpc.Url(strPath));
			request.Timeout = 30000;
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
