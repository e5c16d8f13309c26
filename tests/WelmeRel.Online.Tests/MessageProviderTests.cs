using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>Message providers as the site administration sets them up (provider commands to the gateway).</summary>
	[Collection("Gateway")]
	public class MessageProviderTests
	{
		private const string PHONE = "+46701095000";
		private readonly GatewayFixture m_gateway;

		public MessageProviderTests(GatewayFixture gateway)
		{
			m_gateway = gateway;
		}

		/// <summary>
		/// SMS route through the HTTP message provider (049): an SMS that the provider's URL receives (:8008/HttpMessage/)
		/// from the phone of a WelmeRel device becomes the device's input and its position is stored; a message queued
		/// for the device leaves as an HTTP GET to the provider's URL; a wrong provider password is refused (403).
		/// The route serves only this number and is tried first (execution order 0), ahead of the driver tests' SMS
		/// proxy route, which takes every SMS.
		/// </summary>
		[Fact]
		public void HttpSmsRouteTurnsAnSmsIntoInputAndSendsOne()
		{
			DeviceUser.Reset();
			Device device = SmsDevice();
			using (HttpListener gateway = new HttpListener())
			{
				gateway.Prefixes.Add("http://127.0.0.1:31095/sms/");
				gateway.Start();
				SmsRouteProviderBag bag = new SmsRouteProviderBag(new ProviderBag(0, null, "HTTP SMS", true, TypeID("WelmeRel.HttpMessage.HttpMessageProvider"),
					DateTime.MinValue, "http://127.0.0.1:31095/sms/", "smsuser", "smspw", 0, 0, null, 0, null, false, false), 0, new int[0], new string[] { PHONE }, MSISDN.Empty);
				PopProviderTests.Command(new UpdateSmsRouteProviderCmdBuilder(bag));

				string strSms = Encoding.ASCII.GetString(new FRPOS(new Position(18.6435, 60.1282, 4), new Velocity(2, 10), DateTime.UtcNow, DeviceUser.USERNAME).ToByteArray());
				string strQuery = "?username=smsuser&pw={0}&clientaddress=" + Uri.EscapeDataString(PHONE) + "&message=" + Uri.EscapeDataString(strSms);
				Assert.Equal(HttpStatusCode.Forbidden, Get("http://127.0.0.1:8008/HttpMessage/" + string.Format(strQuery, "wrong")));
				Assert.Equal(HttpStatusCode.OK, Get("http://127.0.0.1:8008/HttpMessage/" + string.Format(strQuery, "smspw")));
				Assert.True(HttpDeviceInputTests.Wait(() => Convert.ToInt64(GatewayFixture.Scalar("SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = " +
					DeviceUser.User.ID + " AND ROUND(d.latitude / 10000000, 4) = 60.1282")) == 1));

				Task<HttpListenerContext> sent = gateway.GetContextAsync();
				InSession(() => m_gateway.Application.ProviderManager.QueueMessageForSending(new ProviderMessage(PHONE, "where are you", DateTime.UtcNow, "sms"), device, DeviceUser.User));
				Assert.True(sent.Wait(30000));
				Assert.Equal("where are you", sent.Result.Request.QueryString["message"]);
				Assert.Equal(PHONE, sent.Result.Request.QueryString["clientaddress"]);
				sent.Result.Response.Close();
			}
		}

		/// <summary>Looking up the SMS route of a device's own number (the site administration's _MatchSmsRouteProvider)
		/// leaves the device's stored number as it was.</summary>
		[Fact]
		public void MatchingTheSmsRouteOfADeviceKeepsItsNumber()
		{
			DeviceUser.Reset();
			Device device = SmsDevice();
			InSession(() => WelmeRel.Online.Net.Tcp.WelmeRelClientTrust.Execute(new MatchSmsRouteProviderCmdBuilder(PHONE)));
			System.Threading.Thread.Sleep(1000);
			Device stored = new Device();
			stored.LoadByID(device.ID);
			Assert.Equal(MSISDN.Parse(PHONE), stored.MSISDN);
		}

		/// <summary>A user without the site administration's login is refused the providers and their passwords
		/// (_SelectProviders), as an error or a closed connection.</summary>
		[Fact]
		public void ProvidersAreNotListedToAnApplicationUser()
		{
			InSession(() => Assert.ThrowsAny<WelmeRel.Client.GateException>(() => WelmeRel.Online.Net.Tcp.WelmeRelClientTrust.Execute(new WelmeRel.Online.Net.Command.SelectProvidersCmdBuilder())));
		}

		/// <summary>Runs a step in the session of the logged-in user, as the site administration (which sends its
		/// commands over TCP in the trusted domain) and the notifiers do.</summary>
		internal static void InSession(Action step)
		{
			Privitix.Directory.Session session = new Privitix.Directory.AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", DeviceUser.Application.ID);
			Privitix.Directory.Session.StartSessionRoundTrip(session);
			try
			{
				step();
			}
			finally
			{
				Privitix.Directory.Session.EndSessionRoundTrip();
			}
		}

		private static Device SmsDevice()
		{
			Device device = new Device();
			try
			{
				device.LoadByMSISDN(MSISDN.Parse(PHONE));
			}
			catch (DeviceNotFoundException)
			{
				device = new Device();
				device.DeviceName = "SMS unit";
				device.DeviceOwnerID = DeviceUser.User.ID;
				device.MSISDN = MSISDN.Parse(PHONE);
				device.ProtocolID = "WelmeRel";
				device.Update();
			}
			return device;
		}

		internal static int TypeID(string strTypeName)
		{
			return Convert.ToInt32(GatewayFixture.Scalar("SELECT type_id FROM loadable_type WHERE type_name = '" + strTypeName + "'"));
		}

		internal static HttpStatusCode Get(string strUrl)
		{
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(strUrl).GetResponse())
				{
					return response.StatusCode;
				}
			}
			catch (WebException x)
			{
				return ((HttpWebResponse)x.Response).StatusCode;
			}
		}
	}
}
