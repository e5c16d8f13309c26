using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Privitix;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using WelmeRel.SignUp.Application;
using Xunit;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// A SignUp application, SiteUser its administrator (the sign-up administration gives no privileges, so still
	/// one licensed user).
	/// </summary>
	[Collection("Site")]
	public class SignUpTests
	{
		private const string SIGNUP_SITE = "http://signup.example/form.html";

		private static readonly object m_oSync = new object();
		private static SignUpApplication m_application;

		/// <summary>
		/// The administrator allows a sign-up site on Admin.aspx (Sign Up Sites lists it); the site's form gets the
		/// devices offered and signs an account up through SignUp.ashx. The sign-up creates the account with a
		/// VehicleTracker application, configures the device by SMS (to the SMS proxy of the server's SMS route) and
		/// mails the password (to the server's SMTP server); a first sign-up whose mail finds no SMTP server is undone
		/// whole (application, user and devices), so the same sign-up made again succeeds. With the mailed password
		/// the new account logs in on the portal, whose gateway lists its one application and so goes on to it. A
		/// signed-up account is a second user with _DeviceLogin, over what a server without a licence allows (nothing
		/// on the sign-up's path checks it), so its application is removed afterwards, as SiteAdmin removes one.
		/// </summary>
		[Fact]
		public void AccountIsSignedUpAndListed()
		{
			SignUpApplication app = m_Application();
			SiteClient admin = m_LogIn(app);
			admin.PostBack(new Dictionary<string, string> { { "__EVENTTARGET", "LinkButtonSettingsUnselected" } });
			admin.PostBack(new Dictionary<string, string> { { "__EVENTTARGET", "DataListMenu$ctl02$ctl00" } });
			admin.PostBack(new Dictionary<string, string>
			{
				{ "SignUpSites$TextBoxReferrerURL", "signup.example" },
				{ "SignUpSites$ButtonAddReferrer", "Add" },
			});
			Assert.Contains("http://signup.example/", admin.Html);

			BlockingCollection<string[]> sms = m_SmsRoute();
			SiteClient form = new SiteClient();
			string strParams = "{\"appId\":" + app.ID + ",\"groupName\":\"" + app.AdminGroup.Name + "\"";
			string strDefinitionID = Regex.Match(m_Call(form, "GetDevices", strParams + "}"), "\"Name\":\"Sanav CT-24\".*?\"id\":(\\d+)").Groups[1].Value;
			Assert.NotEqual("", strDefinitionID);
			string strCommit = strParams + ",\"strUsername\":\"signedup\",\"strEmail\":\"signedup@example.org\",\"iDeviceDefinitionID\":" +
				strDefinitionID + ",\"strIMEI\":\"356000000000075\",\"strMSISDN\":\"+46701230001\",\"strAPN\":\"internet\",\"strGPRSUname\":\"\",\"strGPRSPwd\":\"\",\"iMobileNetworkId\":-1}";
			try
			{
				m_SetSmtpServer(2526);
				string strFailed = m_Call(form, "CommitSignUp", strCommit);
				Assert.True(strFailed.Contains("\"message\":\"Email could not be sent\""), strFailed);
				string[] arrSms;
				Assert.True(sms.TryTake(out arrSms, 20000), "No configuration SMS");

				BlockingCollection<string> mails = m_SmtpServer();
				string strSignUp = m_Call(form, "CommitSignUp", strCommit);
				Assert.True(strSignUp.Contains("\"exceptions\":[]"), strSignUp);
				Assert.True(sms.TryTake(out arrSms, 20000), "No configuration SMS");
				Assert.Equal("+46701230001", arrSms[0]);
				Assert.Contains("GPRS,internet", arrSms[1]);
				string strMail;
				Assert.True(mails.TryTake(out strMail, 20000), "No sign-up mail");

				SiteClient account = new SiteClient();
				account.Get("Index.aspx");
				account.PostBack(new Dictionary<string, string>
				{
					{ "LoginControl$TextBoxUsername", "signedup" },
					{ "LoginControl$TextBoxPassword", Regex.Match(strMail, "Password: (\\w+)").Groups[1].Value },
					{ "LoginControl$btnLogin", "Login" },
				});
				Assert.Contains(SiteFixture.BASE_URL + "/VehicleTracker/Index.aspx?appid=" + Regex.Match(strMail, "appId=(\\d+)").Groups[1].Value, account.Visited);
			}
			finally
			{
				object oAppID = SiteFixture.Scalar("SELECT MIN(g.application_id) FROM users u JOIN user_groups ug ON ug.user_id = u.user_id " +
					"JOIN groups g ON g.group_id = ug.group_id WHERE u.username = ?", "signedup");
				if (oAppID != null && oAppID != DBNull.Value)
				{
					Privitix.Directory.Application signedUp = new Privitix.Directory.Application();
					signedUp.LoadByID(Convert.ToInt32(oAppID));
					signedUp.Remove();
					signedUp.Update();
				}
			}
		}

		/// <summary>
		/// The e-mail tab of Admin.aspx with the sender left empty shows its own message.
		/// </summary>
		[Fact]
		public void EmailTemplateWithoutSenderShowsItsMessage()
		{
			SiteClient admin = m_LogIn(m_Application());
			admin.PostBack(new Dictionary<string, string> { { "__EVENTTARGET", "LinkButtonEmailUnselected" } });
			admin.PostBack(new Dictionary<string, string>
			{
				{ "EmailTemplate$TextBoxSenderAddress", "" },
				{ "EmailTemplate$TextBoxSubject", "Welcome" },
				{ "EmailTemplate$ButtonSave", "Save" },
			});
			Assert.Equal("E-Mail address was not in a valid format", admin.Text("EmailTemplate_LabelMessage"));
		}

		private static SignUpApplication m_Application()
		{
			lock (m_oSync)
			{
				if (m_application == null)
				{
					SignUpApplication app = new SignUpApplication();
					app.Name = "Sign-up";
					app.AddAdministrator(SiteUser.User);
					app.Update();
					m_application = app;
				}
				return m_application;
			}
		}

		private static SiteClient m_LogIn(SignUpApplication app)
		{
			SiteClient client = new SiteClient();
			client.Get("SignUp/Index.aspx?appid=" + app.ID);
			client.PostBack(new Dictionary<string, string>
			{
				{ "LoginControl$TextBoxUsername", SiteUser.USERNAME },
				{ "LoginControl$TextBoxPassword", SiteUser.PASSWORD },
				{ "LoginControl$btnLogin", "Login" },
			});
			Assert.True(client.Url.Contains("/SignUp/Admin.aspx"), client.Text("LoginControl_LabelError"));
			return client;
		}

		/// <summary>A call of the sign-up form's script on the sign-up site.</summary>
		private static string m_Call(SiteClient client, string strMethod, string strParams)
		{
			return client.Post("Services/SignUp.ashx", "application/json", "{\"id\":1,\"method\":\"" + strMethod + "\",\"params\":" + strParams + "}", SIGNUP_SITE);
		}

		/// <summary>
		/// The server's SMS route as SiteAdmin's SMS page adds it: a proxy message provider, and its SMS proxy logged in,
		/// answering the outgoing SMS as sent; the SMS it gets (number, text).
		/// </summary>
		private static BlockingCollection<string[]> m_SmsRoute()
		{
			int iTypeID = Convert.ToInt32(SiteFixture.Scalar("SELECT type_id FROM loadable_type WHERE type_name = ?", typeof(ProxyMessageProvider).FullName));
			ProviderBag bag = new ProviderBag(0, null, "Sign-up SMS proxy", true, iTypeID, DateTime.MinValue, null, "signupsms", "Sms2Proxy", 0, 0, null, 0, null, false, false);
			WelmeRelClientCmd system = new WelmeRelClientCmd("127.0.0.1", 30175);
			system.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			system.CmdToServer(new UpdateSmsRouteProviderCmdBuilder(new SmsRouteProviderBag(bag, 1, new int[0], new string[0], MSISDN.Parse("+46700000001"))));
			system.Disconnect();

			BlockingCollection<string[]> sent = new BlockingCollection<string[]>();
			WelmeRelClientCmd proxy = new WelmeRelClientCmd("127.0.0.1", 30175);
			proxy.CmdFromServer += delegate(WelmeRelClient c, GenericCmd cmd)
			{
				if (cmd.Command == "_ProxyMessage")
				{
					sent.Add(new string[] { cmd.GetValue("ClientAddress"), cmd.GetValue("Message") });
					((WelmeRelClientCmd)c).RetToServer(new FRRET(null, "_ProxyMessage"), null);
				}
			};
			proxy.Connect("signupsms", "Sms2Proxy");
			proxy.CmdToServer(new FRCMD(null, "_SupportsProxyMessage"));
			return sent;
		}

		/// <summary>
		/// An SMTP server on 127.0.0.1:2525 (without authentication: the password setting is empty), set as the site's
		/// mail server; the messages it receives.
		/// </summary>
		private static BlockingCollection<string> m_SmtpServer()
		{
			BlockingCollection<string> received = new BlockingCollection<string>();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 2525);
			listener.Start();
			new Thread(delegate()
			{
				using (TcpClient tcp = listener.AcceptTcpClient())
				using (StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.ASCII))
				using (StreamWriter writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
				{
					writer.WriteLine("220 test");
					StringBuilder sbData = null;
					string strLine;
					while ((strLine = reader.ReadLine()) != null)
					{
						if (sbData != null)
						{
							if (strLine == ".")
							{
								received.Add(sbData.ToString());
								sbData = null;
								writer.WriteLine("250 OK");
							}
							else
							{
								sbData.AppendLine(strLine);
							}
						}
						else if (strLine.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
						{
							sbData = new StringBuilder();
							writer.WriteLine("354 Go ahead");
						}
						else if (strLine.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
						{
							writer.WriteLine("221 Bye");
							break;
						}
						else
						{
							writer.WriteLine("250 OK");
						}
					}
				}
				listener.Stop();
			}) { IsBackground = true }.Start();
			m_SetSmtpServer(2525);
			return received;
		}

		/// <summary>
		/// 127.0.0.1:<paramref name="iPort"/> set as the site's mail server as SiteAdmin's settings service sets it: the
		/// site settings written, and the service's mirror message that resets the site's settings cache posted to the
		/// site's System.ashx.
		/// </summary>
		private static void m_SetSmtpServer(int iPort)
		{
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
			settings.SetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_HOSTNAME, "127.0.0.1");
			settings.SetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_PORT, iPort);
			settings.SetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_SENDER, "server@example.org");
			settings.SetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_PASSWORD, "");
			settings.Update();
			string strArgument = Privitix.Serialization.Json.ToJsonObject(new MirroredMutatedArgument(new SettingsManager.SettingsManagerMirrorer())
				.AddArgument("operation", "ResetSiteSettingsCache")).ToString();
			SiteClient client = new SiteClient();
			client.Get("Index.aspx");
			client.PostBack(new Dictionary<string, string>
			{
				{ "LoginControl$TextBoxUsername", SiteUser.USERNAME },
				{ "LoginControl$TextBoxPassword", SiteUser.PASSWORD },
				{ "LoginControl$btnLogin", "Login" },
			});
			string strReset = client.Post("Services/System.ashx", "application/json",
				"{\"id\":1,\"method\":\"MirroredHasMutated\",\"params\":{\"appId\":0,\"argument\":" + strArgument + "}}");
			Assert.True(strReset.StartsWith("{\"id\":1,\"result\""), strReset);
		}
	}
}
