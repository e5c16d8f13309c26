using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Client;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;
using WelmeRel.Online.Net.Email;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Pop;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>065's POP provider with the minimal device plug-in below, polling a local POP3 server (dovecot).</summary>
	[Collection("Gateway")]
	public class PopProviderTests
	{
		public const string DEVICE_EMAIL = "popunit@example.org";

		public PopProviderTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A mail from a device's e-mail address carrying its report in the server's protocol, polled by a POP provider
		/// set up and started with the site administration's provider commands (_UpdateProvider, _StartProvider), is
		/// the device's input: its position is stored and the mail is deleted from the mailbox. A provider without a
		/// password is refused at its start.
		/// </summary>
		[Fact]
		public void PolledMailBecomesDeviceInputAndIsDeleted()
		{
			using (Dovecot pop3 = new Dovecot())
			{
				DeviceUser.Reset();
				EmailDevice();
				string strReport = Encoding.ASCII.GetString(new FRPOS(new Position(14.2315, 61.4077, 3), new Velocity(2, 10), DateTime.UtcNow, DeviceUser.USERNAME).ToByteArray());
				File.WriteAllText(Path.Combine(pop3.Maildir, "new", "1.mail"), "From: " + DEVICE_EMAIL + "\r\nTo: tracker@example.org\r\nSubject: report\r\n\r\n" + strReport);

				int iTypeID = MessageProviderTests.TypeID(typeof(PopReportProvider).FullName);
				Assert.Throws<GateCommandException>(() => StartProvider(new ProviderBag(0, null, "POP no password", false, iTypeID, DateTime.MinValue,
					"127.0.0.1", "tracker", null, 0, pop3.Port, null, 0, null, false, false)));
				int iProviderID = StartProvider(new ProviderBag(0, null, "POP reports", false, iTypeID, DateTime.MinValue,
					"127.0.0.1", "tracker", "mailpw", 0, pop3.Port, null, 0, null, false, false));
				try
				{
					// the first poll comes a minute after the start (PollingMessageProvider's shortest interval)
					string strSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = " +
						DeviceUser.User.ID + " AND ROUND(d.latitude / 10000000, 4) = 61.4077";
					for (int i = 0; i < 180 && (Convert.ToInt64(GatewayFixture.Scalar(strSql)) == 0 || pop3.MailCount() > 0); i++)
					{
						System.Threading.Thread.Sleep(500);
					}
					Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar(strSql)));
					Assert.Equal(0, pop3.MailCount());
				}
				finally
				{
					Command(new StopProviderCmdBuilder(iProviderID));
				}
			}
		}

		/// <summary>Saves the provider (_UpdateProvider) and starts it (_StartProvider) as SiteAdmin's providers page does.</summary>
		private static int StartProvider(ProviderBag bag)
		{
			Command(new UpdateProviderCmdBuilder(bag));
			int iProviderID = Convert.ToInt32(GatewayClient.Scalar("SELECT MAX(msg_prov_id) FROM message_provider WHERE msg_prov_name = ?", bag.Name));
			Command(new StartProviderCmdBuilder(iProviderID));
			return iProviderID;
		}

		internal static void Command(FRCMD cmd)
		{
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
			try
			{
				client.CmdToServer(cmd);
			}
			finally
			{
				client.Disconnect();
			}
		}

		private static void EmailDevice()
		{
			Device device = new Device();
			try
			{
				device.LoadByEmail(DEVICE_EMAIL);
			}
			catch (DeviceNotFoundException)
			{
				device = new Device();
				device.DeviceName = "POP unit";
				device.DeviceOwnerID = DeviceUser.User.ID;
				device.Email = DEVICE_EMAIL;
				device.ProtocolID = "WelmeRel";
				device.Update();
			}
		}

		/// <summary>
		/// Debian's dovecot as a POP3 server on a free loopback port, run by the test as an unprivileged process (nobody
		/// when the test runs as root), with its own configuration, one passwd-file user (tracker/mailpw) and his Maildir.
		/// </summary>
		private class Dovecot : IDisposable
		{
			private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "welmerel-pop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			private readonly Process m_process;

			public Dovecot()
			{
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				Port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
				string strUser = Run("id", "-un"), strGroup = Run("id", "-gn");
				bool bRoot = strUser == "root";
				if (bRoot)
				{
					strUser = "nobody";
					strGroup = "nogroup";
				}
				foreach (string strSub in new string[] { "new", "cur", "tmp" })
				{
					System.IO.Directory.CreateDirectory(Path.Combine(Maildir, strSub));
				}
				File.WriteAllText(Path.Combine(m_strDir, "passwd"), "tracker:{PLAIN}mailpw\n");
				File.WriteAllText(Path.Combine(m_strDir, "dovecot.conf"), string.Join("\n",
					"base_dir = " + m_strDir + "/run", "state_dir = " + m_strDir + "/state", "log_path = " + m_strDir + "/dovecot.log",
					"protocols = pop3", "listen = 127.0.0.1", "ssl = no", "disable_plaintext_auth = no",
					"default_login_user = " + strUser, "default_internal_user = " + strUser, "default_internal_group = " + strGroup,
					"mail_location = maildir:" + Maildir,
					"passdb {", "  driver = passwd-file", "  args = scheme=PLAIN " + m_strDir + "/passwd", "}",
					"userdb {", "  driver = static", "  args = uid=" + strUser + " gid=" + strGroup + " home=" + m_strDir, "}",
					"service pop3-login {", "  chroot =", "  inet_listener pop3 {", "    port = " + Port, "  }", "}",
					"service anvil {", "  chroot =", "}", ""));
				ProcessStartInfo start = new ProcessStartInfo("/usr/sbin/dovecot", "-F -c " + m_strDir + "/dovecot.conf") { UseShellExecute = false };
				if (bRoot)
				{
					Run("chown", "-R nobody:nogroup " + m_strDir);
					start.Arguments = "--reuid=nobody --regid=nogroup --clear-groups " + start.FileName + " " + start.Arguments;
					start.FileName = "/usr/bin/setpriv";
				}
				m_process = Process.Start(start);
				for (int i = 0; i < 40 && !m_Answers(); i++)
				{
					System.Threading.Thread.Sleep(250);
				}
			}

			public int Port { get; private set; }

			public string Maildir
			{
				get { return Path.Combine(m_strDir, "Maildir"); }
			}

			public int MailCount()
			{
				return System.IO.Directory.GetFiles(Path.Combine(Maildir, "new")).Length + System.IO.Directory.GetFiles(Path.Combine(Maildir, "cur")).Length;
			}

			private bool m_Answers()
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
					{
						return true;
					}
				}
				catch (SocketException)
				{
					return false;
				}
			}

			private static string Run(string strFile, string strArguments)
			{
				using (Process process = Process.Start(new ProcessStartInfo(strFile, strArguments) { UseShellExecute = false, RedirectStandardOutput = true }))
				{
					string strOut = process.StandardOutput.ReadToEnd().Trim();
					process.WaitForExit();
					return strOut;
				}
			}

			public void Dispose()
			{
				if (!m_process.HasExited)
				{
					Run("kill", m_process.Id.ToString());
					m_process.WaitForExit(10000);
				}
				m_process.Dispose();
				System.IO.Directory.Delete(m_strDir, true);
			}
		}
	}

	/// <summary>
	/// The minimal device plug-in on 065's bases: a POP provider whose messages are the mails' senders and texts.
	/// </summary>
	[Loadable(Description = "POP reports of e-mail devices (test plug-in)", Installable = false)]
	public class PopReportProvider : PopMessageProvider
	{
		protected override ProviderMessage CreateMessage(MailMessage message)
		{
			return new ProviderMessage(message.From.Address, message.Body, DateTime.UtcNow, "email");
		}
	}

	/// <summary>
	/// Its listener: a mail from a device of the server's protocol, found by its e-mail address, is that device's input.
	/// </summary>
	[Loadable(Installable = true, Description = "WelmeRel protocol over POP mail (test plug-in)")]
	public class PopReportListener : PopListener
	{
		public override string ProtocolID
		{
			get { return "WelmeRel"; }
		}

		public override bool IsCompatible(ProviderMessage message)
		{
			if (message.Transport != Transport)
			{
				return false;
			}
			Device device = new Device();
			try
			{
				device.LoadByEmail(message.ClientAddress);
			}
			catch (DeviceNotFoundException)
			{
				return false;
			}
			return device.ProtocolID == ProtocolID;
		}

		protected override NmeaConnection CreateConnection(ProviderMessage message)
		{
			return new PopReportConnection(message.ClientAddress);
		}

		protected override void OnStart()
		{
		}

		protected override void OnStop()
		{
		}

		public override void Install(LoadableType typeInfo)
		{
			Enabled = true;
			base.Install(typeInfo);
		}
	}

	/// <summary>
	/// The device's connection: the server's own protocol (as on TCP 30175) over mail, the device logged in by the
	/// e-mail address that sent it (as an SMS device is by its number); answers go back as mail.
	/// </summary>
	public class PopReportConnection : PlainEmailConnection
	{
		public PopReportConnection(string strEmail)
			: base(strEmail)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new WelmeRelTcpProtocol(this);
		}

		public override void Start()
		{
			Device device = new Device();
			device.LoadByEmail(ClientAddress);
			Login(device);
		}
	}
}
