using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Templating;
using Privitix.Time;
using Privitix.Validation;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using WelmeRel.Online.Net.Email;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Email;
using WelmeRel.Online.Notification.Flag;
using WelmeRel.Online.Notification.Sms;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class EventRuleTests
	{
		public const int SMTP_PORT = 31025;

		public EventRuleTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A rule with an analog expression (speed above 20 m/s), a day-of-week pre-condition and a duration
		/// post-condition fires on a position that a device sends over TCP 30175: its gate event is written and its
		/// e-mail notifier's mail reaches the local SMTP server through the e-mail route provider (set up as SiteAdmin
		/// sets it up, with _UpdateEmailRouteProvider); its SMS notifier's message goes through the SMS route provider
		/// to an SMS proxy logged in over TCP 30175, which acknowledges it. The rule editor's validation refuses a rule
		/// without expressions.
		/// </summary>
		[Fact]
		public void RuleFiresOnPositionWritesEventAndMailsTheUser()
		{
			GateUser user = DeviceUser.User;
			string strSpool = Path.Combine(Path.GetTempPath(), "welmerel-mail-" + Guid.NewGuid().ToString("N"));
			using (Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + SMTP_PORT + " -c aiosmtpd.handlers.Mailbox " + strSpool) { UseShellExecute = false }))
			{
				try
				{
					for (int i = 0; i < 40 && !Listens(SMTP_PORT); i++)
					{
						Thread.Sleep(250);
					}
					int iTypeID = Convert.ToInt32(GatewayClient.Scalar("SELECT type_id FROM loadable_type WHERE type_name = ?", typeof(SmtpPopEmailMessageProvider).FullName));
					EmailRouteProviderBag provider = new EmailRouteProviderBag(new ProviderBag(0, null, "Local SMTP", true, iTypeID, DateTime.MinValue, null, null, null, 0, 0, null, 0, null, true, false),
						1, new int[0], new string[0], "gateway@example.org", "127.0.0.1", SMTP_PORT, "", "", false);
					GatewayClient.Trusted(new SystemUser(), new UpdateEmailRouteProviderCmdBuilder(provider));
					// The SMS route: a proxy (a phone with the WelmeRel SMS proxy) that logs in over TCP 30175 as its user. It
					// serves the user's number and is tried first (execution order 0), ahead of the driver tests' route for every SMS.
					int iProxyTypeID = Convert.ToInt32(GatewayClient.Scalar("SELECT type_id FROM loadable_type WHERE type_name = ?", typeof(ProxyMessageProvider).FullName));
					SmsRouteProviderBag proxy = new SmsRouteProviderBag(new ProviderBag(0, null, "SMS proxy", true, iProxyTypeID, DateTime.MinValue, null, "smsproxy", "Proxy2Sms", 0, 0, null, 0, null, true, false),
						0, new int[0], new string[] { "+46701234567" }, MSISDN.Parse("+46700000001"));
					GatewayClient.Trusted(new SystemUser(), new UpdateSmsRouteProviderCmdBuilder(proxy));
					user.ConfigureEntities(new GateUser.UserConfiguration(null, MSISDN.Parse("+46701234567"), "g3device@example.org", null, DeviceUser.Application.ID));

					EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
					rule.Name = "Speeding";
					rule.ApplicationID = DeviceUser.Application.ID;
					AnalogMessageExpression speed = new AnalogMessageExpression();
					speed.MessageFieldID = Convert.ToInt32(GatewayClient.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Speed", "WelmeRelDevice"));
					speed.RelationalOperator = RelationalOperator.GREATER;
					speed.CompareValue = 20;
					rule.Expressions.Add(speed);
					EmailSelfNotifier mail = new EmailSelfNotifier();
					mail.ApplicationID = DeviceUser.Application.ID;
					mail.Mode = Notifier.NotificationMode.Start;
					mail.Subject = "Speeding";
					mail.MessageTemplateText = "Too fast";
					rule.Notifiers.Add(mail);
					SmsSelfNotifier sms = new SmsSelfNotifier();
					sms.ApplicationID = DeviceUser.Application.ID;
					sms.Mode = Notifier.NotificationMode.Start;
					sms.MessageTemplateText = "Too fast by SMS";
					rule.Notifiers.Add(sms);
					DayOfWeekPeriodEvaluatorPreCondition always = new DayOfWeekPeriodEvaluatorPreCondition();
					always.Periods.Add(DayOfWeekPeriod.Always);
					rule.PreConditions.Add(always);
					EventDurationEvaluatorPostCondition duration = new EventDurationEvaluatorPostCondition();
					duration.RelationalOperator = RelationalOperator.GREATER_OR_EQUAL;
					rule.PostConditions.Add(duration);
					rule.SupportUI = true;

					// The rule editor (in the user's session) refuses to save a rule with errors: one without expressions has one.
					using (Privitix.Directory.AuthenticationManager.SwitchUser(user))
					{
						Assert.Empty(new Validator().Validate(rule).Where(e => e.Severity == Severity.Error));
						EventExpressionEvaluatorWriter empty = new EventExpressionEvaluatorWriter();
						empty.ApplicationID = DeviceUser.Application.ID;
						Assert.Contains(new Validator().Validate(empty), e => e.Severity == Severity.Error && e.Message == "EXPRESSION_EVALUATOR_NO_EXPRESSIONS");
					}
					rule.Update();
					// As the rule editor does after a save: the application's devices reconnect to load the rule.
					GatewayClient.Trusted(new SystemUser(), new DisconnectDeviceCmdBuilder(rule.ApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));

					NetworkStream proxyStream, stream;
					using (GatewayClient.Login("smsproxy", "Proxy2Sms", out proxyStream))
					using (GatewayClient.Login(DeviceUser.USERNAME, DeviceUser.PASSWORD, out stream))
					{
						GatewayClient.Send(proxyStream, new FRCMD(null, "_SupportsProxyMessage").ToSentence());
						Assert.True(FRRET.IsFRRET(GatewayClient.Receive(proxyStream)));
						GatewayClient.Send(stream, new FRPOS(new Position(18.07, 59.33), new Velocity(30, 90), DateTime.UtcNow, DeviceUser.USERNAME).ToSentence());

						// The SMS to the user's phone number, handed to the proxy and acknowledged by it.
						Assert.Equal("_ProxyMessage", new FRCMD(GatewayClient.Receive(proxyStream)).Command);
						Assert.Equal("+46701234567", new FRVAL(GatewayClient.Receive(proxyStream)).Value);
						Assert.Equal("Too fast by SMS", new FRVAL(GatewayClient.Receive(proxyStream)).Value);
						GatewayClient.Send(proxyStream, new FRRET(null, "_ProxyMessage").ToSentence());

						Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ? AND user_id = ?", rule.ID, user.ID));
						string strNew = Path.Combine(strSpool, "new");
						for (int i = 0; i < 80 && (!System.IO.Directory.Exists(strNew) || System.IO.Directory.GetFiles(strNew).Length == 0); i++)
						{
							Thread.Sleep(250);
						}
						string strMail = File.ReadAllText(System.IO.Directory.GetFiles(strNew)[0]);
						Assert.Contains("g3device@example.org", strMail);
						Assert.Contains("Too fast", strMail);
						Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM provider_message WHERE message = ? AND delivery_status = ?", "Too fast by SMS", (int)DeliveryStatus.Delivered));
					}
				}
				finally
				{
					smtp.Kill();
					System.IO.Directory.Delete(strSpool, true);
				}
			}
		}

		/// <summary>
		/// An expression exported without a message field (its field element empty) is imported with the relational
		/// operator that the export wrote.
		/// </summary>
		[Fact]
		public void ExpressionWithoutAFieldKeepsItsOperatorThroughExportAndImport()
		{
			AnalogMessageExpression exported = new AnalogMessageExpression();
			exported.RelationalOperator = RelationalOperator.GREATER;
			System.Text.StringBuilder xml = new System.Text.StringBuilder();
			using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(xml))
			{
				writer.WriteStartElement("EventExpression", TemplateXmlNode.NAMESPACE);
				exported.ExportObjectDataXML(new TemplateXmlWriter(writer), null);
				writer.WriteEndElement();
			}
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			document.LoadXml(xml.ToString());
			System.Xml.XmlNamespaceManager namespaces = new System.Xml.XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace(TemplateXmlNode.PREFIX, TemplateXmlNode.NAMESPACE);

			AnalogMessageExpression imported = new AnalogMessageExpression();
			imported.ImportObjectDataXML(new TemplateXmlNode(document.DocumentElement, namespaces), null);
			Assert.Equal(RelationalOperator.GREATER, imported.RelationalOperator);
		}

		/// <summary>
		/// A rule holding a message expression that has no message field yet lists the template variables its notifiers
		/// can use (its bag, as the rule editor refreshes its notifiers with): the rule's own, none of the expression's field.
		/// </summary>
		[Fact]
		public void RuleWithAnExpressionWithoutAFieldListsItsVariables()
		{
			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.ApplicationID = DeviceUser.Application.ID;
			rule.Expressions.Add(new AnalogMessageExpression());
			rule.Expressions.Add(new DerivateMessageExpression());
			Assert.Contains(rule.ToBag().SupportedVariables, v => v.Key == "RULE_NAME");
		}

		/// <summary>
		/// Two flag notifiers with different operations flag the same event; when one of them ends, only its own flag
		/// is removed.
		/// </summary>
		[Fact]
		public void FlagNotifierEndRemovesOnlyItsOwnOperationsFlag()
		{
			GateEventWriter gateEvent = new GateEventWriter();
			gateEvent.BoundingBox = new BoundingBox(new Position(18.07, 59.33), DateTime.UtcNow);
			NotificationContext context = new NotificationContext(null, DeviceUser.User.ID, 0, null, gateEvent);
			FlagNotifier first = new FlagNotifier();
			first.OperationID = 1;
			FlagNotifier second = new FlagNotifier();
			second.OperationID = 2;
			first.Notify(context);
			second.Notify(context);
			second.NotifyEnd(context);
			Assert.Equal("1", Convert.ToString(GatewayClient.Scalar("SELECT GROUP_CONCAT(flag_notifier_operation_id) FROM flag_notifier_event WHERE gate_event_id = ?", gateEvent.LongID)));
		}

		/// <summary>
		/// A driver's virtual track, rebuilt by the post-processing that a read of the driver's tracks runs (the FatFreak
		/// reader), from the vehicle's track and a rule (ignition on) that the driver's status row names, as the driver manager
		/// writes it: the track runs over every position of the rule's event, from the ignition going on to the last position
		/// before it goes off.
		/// </summary>
		[Fact]
		public void DriversVirtualTrackHoldsEveryPositionOfTheRulesEvent()
		{
			GateUser driver = new GateUser();
			driver.Username = "driver" + Guid.NewGuid().ToString("N").Substring(0, 6);
			driver.Password = "Driver1";
			driver.Update();

			// Ignition on, then 0.01 degrees of latitude (1112 m) north, back and north again a second apart (3336 m); ignition off.
			// Then ignition on and off at the next position, and on again for two positions.
			string strIgnition = "1---0101-0";
			DeviceUser.Reset();
			DateTime dtStart = new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond + TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			WelmeRel.Client.WelmeRelClientCmd client = new WelmeRel.Client.WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect("TRUST", DeviceUser.USERNAME, null, DeviceUser.Application.ID);
			try
			{
				for (int i = 0; i < strIgnition.Length; i++)
				{
					SendMessage message = new SendMessage(new TrackPoint(new Position(16.00, 58.00 + (i % 2) * 0.01, 0), new Velocity(10, (i % 2) * 180), dtStart.AddSeconds(i)), "WelmeRel");
					if (strIgnition[i] != '-')
						message.AddMessageRecord("Ignition", strIgnition[i] == '1');
					client.CmdToServer(message);
				}
			}
			finally
			{
				client.Disconnect();
			}

			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.Name = "Driver on ignition";
			rule.ApplicationID = DeviceUser.Application.ID;
			DigitalMessageExpression ignition = new DigitalMessageExpression();
			ignition.MessageFieldID = Convert.ToInt32(GatewayClient.Scalar("SELECT msg_field_id FROM msg_field f JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id WHERE f.name = ? AND n.name = ?", "Ignition", "WelmeRel"));
			ignition.RelationalOperator = RelationalOperator.EQUAL;
			ignition.CompareValue = true;
			rule.Expressions.Add(ignition);
			rule.Update();
			WelmeRel.Online.VirtualTrack.VirtualTrackStatusWriter status = new WelmeRel.Online.VirtualTrack.VirtualTrackStatusWriter();
			status.ParentTrackInfoID = Convert.ToInt32(GatewayClient.Scalar("SELECT MAX(track_info_id) FROM track_info WHERE owner_id = ? AND max_time_stamp >= ?", DeviceUser.User.ID, dtStart));
			status.ParentUserID = DeviceUser.User.ID;
			status.ChildUserID = driver.ID;
			status.TrackCategoryID = "_driver";
			status.Kind = WelmeRel.Online.VirtualTrack.VirtualTrackKind.Manual;
			status.EventExpressionEvaluatorID = rule.ID;
			status.CleanCount = 0;
			status.Update();

			using (Privitix.Directory.AuthenticationManager.SwitchUser(DeviceUser.User))
			{
				new WelmeRel.Online.PostProcessing.FatFreakReader().GetTrackInfoByUser(new int[] { driver.ID }, dtStart.AddMinutes(-1), dtStart.AddMinutes(1));
			}
			Assert.Equal(dtStart.AddSeconds(3), Convert.ToDateTime(GatewayClient.Scalar("SELECT max_time_stamp FROM track_info WHERE owner_id = ? AND min_time_stamp = ?", driver.ID, dtStart)));
			Assert.InRange(Convert.ToDouble(GatewayClient.Scalar("SELECT total_distance FROM track_info WHERE owner_id = ? AND min_time_stamp = ?", driver.ID, dtStart)), 3300, 3400);
			// The event that ends at its second position closes its track: the next event starts a track of its own.
			Assert.Equal(dtStart.AddSeconds(8), Convert.ToDateTime(GatewayClient.Scalar("SELECT max_time_stamp FROM track_info WHERE owner_id = ? AND min_time_stamp = ?", driver.ID, dtStart.AddSeconds(7))));
		}

		private static bool Listens(int iPort)
		{
			try
			{
				new TcpClient("127.0.0.1", iPort).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}
	}
}
