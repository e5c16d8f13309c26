using System.Linq;
using netDumbster.smtp;
using Privitix.Directory;
using Privitix.Mail;
using Xunit;

namespace Privitix.Tests
{
	[Collection("Database")]
	public class MailTests
	{
		/// <summary>
		/// Mail (024): a mail sent as the sign-up and password pages send theirs, with the SMTP server, port, account and
		/// sender of the site settings (MAIL_SMTP_*), reaches that server with its recipient, subject and HTML body.
		/// </summary>
		[Fact]
		public void MailIsSentThroughTheSiteSmtpSettings()
		{
			using (SimpleSmtpServer server = SimpleSmtpServer.Start(2525))
			{
				SiteSettings settings = new SiteSettings();
				settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
				settings.SetValue(SettingsKeys.MAIL_SMTP_HOSTNAME, "127.0.0.1");
				settings.SetValue(SettingsKeys.MAIL_SMTP_PORT, 2525);
				settings.SetValue(SettingsKeys.MAIL_SMTP_SENDER, "server@welmerel.example");
				// An SMTP account: without a password the mail would go with the process's default credentials,
				// which Mono's SmtpClient does not support.
				settings.SetValue(SettingsKeys.MAIL_SMTP_USERNAME, "server");
				settings.SetValue(SettingsKeys.MAIL_SMTP_PASSWORD, "smtp-pass");
				settings.Update();
				SettingsManager.ResetSiteSettingsCache();

				MailSender.SendMail("owner@welmerel.example", "Your password", "<b>Gps2Track</b>", true, MailSettingsFactory.GetSMTPSettings(0));

				SmtpMessage message = Assert.Single(server.ReceivedEmail);
				Assert.Equal("owner@welmerel.example", message.ToAddresses.Single().Address);
				Assert.Equal("server@welmerel.example", message.FromAddress.Address);
				Assert.Equal("Your password", message.Subject);
				Assert.Contains("<b>Gps2Track</b>", message.MessageParts[0].BodyData);
			}
		}
	}
}
