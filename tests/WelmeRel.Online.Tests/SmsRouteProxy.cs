using System;
using System.Collections.Concurrent;
using System.Globalization;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// The SMS route of the driver tests: a ProxyMessageProvider added as SiteAdmin's providers page adds one
	/// (_UpdateSmsRouteProvider, no tags or prefixes, so it routes every SMS), and the SMS proxy client logged in as its
	/// owner: it announces _SupportsProxyMessage, receives the outgoing SMS as _ProxyMessage commands (answered as
	/// sent) and hands in the devices' SMS as _ProxyMessage commands of its own.
	/// </summary>
	internal static class SmsRouteProxy
	{
		private const string USERNAME = "smsrouteproxy";
		private const string PASSWORD = "Sms2Proxy";

		private static readonly object m_oSync = new object();
		private static WelmeRelClientCmd m_client;
		private static readonly BlockingCollection<string[]> m_queueSent = new BlockingCollection<string[]>();

		private static WelmeRelClientCmd m_Client()
		{
			lock (m_oSync)
			{
				if (m_client == null)
				{
					int iTypeID = Convert.ToInt32(TemplateMapperDevices.Scalar("SELECT type_id FROM loadable_type WHERE type_name = ?", typeof(ProxyMessageProvider).FullName));
					ProviderBag bag = new ProviderBag(0, null, "Driver tests SMS proxy", true, iTypeID, DateTime.MinValue, null, USERNAME, PASSWORD, 0, 0, null, 0, null, false, false);
					TemplateMapperDevices.Queue(new UpdateSmsRouteProviderCmdBuilder(new SmsRouteProviderBag(bag, 1, new int[0], new string[0], MSISDN.Parse("+46700000000"))));

					WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
					client.CmdFromServer += delegate(WelmeRelClient c, GenericCmd cmd)
					{
						if (cmd.Command == "_ProxyMessage")
						{
							m_queueSent.Add(new string[] { cmd.GetValue("ClientAddress"), cmd.GetValue("Message") });
							((WelmeRelClientCmd)c).RetToServer(new FRRET(null, "_ProxyMessage"), null);
						}
					};
					client.Connect(USERNAME, PASSWORD);
					client.CmdToServer(new FRCMD(null, "_SupportsProxyMessage"));
					m_client = client;
				}
				return m_client;
			}
		}

		/// <summary>
		/// Starts the route; done before a command is queued, so the SMS finds its provider.
		/// </summary>
		public static void Start()
		{
			m_Client();
		}

		/// <summary>
		/// The next SMS the server sends to the number.
		/// </summary>
		public static string NextSentTo(string strMSISDN)
		{
			string[] arrSms;
			do
			{
				Assert.True(m_queueSent.TryTake(out arrSms, 20000), "No SMS sent to " + strMSISDN);
			}
			while (MSISDN.Parse(arrSms[0]).Raw != MSISDN.Parse(strMSISDN).Raw);
			return arrSms[1];
		}

		/// <summary>
		/// An SMS from the device's number, handed in by the proxy.
		/// </summary>
		public static void FromDevice(string strMSISDN, string strText)
		{
			m_Client().CmdToServer(new ProxyMessageCmdBuilder(strMSISDN, strText, DateTime.UtcNow));
		}
	}
}
