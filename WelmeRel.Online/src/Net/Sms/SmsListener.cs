/*
 * An SMS listener that ties devices to SMS connections, keyed by the phone number (MSISDN).
 * Outgoing traffic gets a new connection logged in by MSISDN when none exists. Incoming provider
 * messages are converted to SmsMessage and handed to the connection for that number. Concrete
 * subclasses supply the connection type through CreateSmsConnection.
 */
using System;
using System.Net.Sockets;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Message.Sms;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Threading;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Net.Sms
{
	public abstract class SmsListener : MessageListener
	{
		private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

		public abstract SmsConnection CreateSmsConnection(MSISDN msisdn);

		/// <summary>
		/// Reuses an existing connection when the base class finds one. Otherwise it opens an
		/// outgoing SMS connection to the device's MSISDN, and a device without a number raises
		/// AuthenticationException.
		/// </summary>
		public override NmeaConnection GetOutgoingConnection(WelmeRel.Online.Directory.Device devTarget, User userSender)
		{
			NmeaConnection con = base.GetOutgoingConnection(devTarget, userSender);
			if (con == null)
			{
				if (devTarget.MSISDN.IsEmpty())
				{
					throw new Privitix.Directory.AuthenticationException(string.Format("Device {0} has no phone number set", devTarget));
				}
				con = CreateSmsConnection(devTarget.MSISDN);
				con.Outgoing = true;
				StartConnection(con);
				con.Login("MSISDN", devTarget.MSISDN.ToString(), null);
			}

			return con;
		}

		/// <summary>
		/// A message is compatible only if its transport is "sms" and its sender number belongs to
		/// a device whose protocol ID equals this listener's; an unparsable number or unknown
		/// device gives false.
		/// </summary>
		public override bool IsCompatible(ProviderMessage message)
		{
			bool bCompatible = false;
			if (string.Compare(message.Transport, "sms", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				try
				{
					WelmeRel.Online.Directory.Device dev = new WelmeRel.Online.Directory.Device();
					dev.LoadByMSISDN(MSISDN.Parse(message.ClientAddress));

					if (string.Compare(dev.ProtocolID, this.ProtocolID, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						bCompatible = true;
					}
				}
				catch (FormatException)
				{	// ignored
				}
				catch (DeviceNotFoundException)
				{	
					// ignored
				}
			}

			return bCompatible;
		}

		protected override void OnStart()
		{
		}

		protected override void OnStop()
		{
		}

		public override string Transport
		{
			get { return "sms"; }
		}

		public override void MessageFromProvider(ProviderMessage message)
		{
			SmsMessage smsMessage = message as SmsMessage;
			if (smsMessage == null)
			{
				if (string.Compare(message.Transport, "sms", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					// A non-SmsMessage with transport "sms" is rebuilt as an SmsMessage from its
					// text, sender number and client timestamp.
					smsMessage = new SmsMessage(message.Message, MSISDN.Parse(message.ClientAddress), message.TimestampClient);
				}
			}

			if (smsMessage != null)
			{
				SmsConnection con = (SmsConnection)FindConnection(smsMessage.MSISDN);
				if (con == null)
				{
					con = CreateSmsConnection(smsMessage.MSISDN);
					StartConnection(con);
				}

				try
				{
					try
					{
						con.StartConnectionRoundTrip();
						con.DeviceToProtocol(smsMessage);
					}
					catch (Exception e)
					{
						// Connection and lock timeout errors are logged and the connection is
						// kept. Authentication, authorization, device-not-found and block errors
						// are dropped silently. Any other error is logged, and every case except
						// the first disposes the connection.
						bool closeCon = true;
						if (e is Privitix.DAO.ConnectionException || e is Privitix.Threading.LockTimeoutException)
						{
							closeCon = false;
							_nlog.ErrorException("Error processing SMS", e);
						}
						else if (e is Privitix.Directory.AuthenticationException || e is WelmeRel.Online.AuthorizationException || e is WelmeRel.Online.DeviceNotFoundException)
						{
						}
						else if (e is Privitix.DAO.BlockException)
						{
						}
						else
						{
							_nlog.ErrorException(string.Format("Error processing SMS for {0}", con), e);
						}
						if (closeCon)
						{
							con.Dispose();
						}
					}
				}
				finally
				{
					// Every round trip started above is ended here, including when processing
					// failed or the connection was disposed.
					con.EndConnectionRoundTrip();
				}
			}
			else
			{
				_nlog.Error("Message not an SMS {0}", message);
			}
		}
	}
}
