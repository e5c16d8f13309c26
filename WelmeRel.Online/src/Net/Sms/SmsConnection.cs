using System;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Message.Sms;
using Privitix.Nmea;
using Privitix.Nmea.Command;

namespace WelmeRel.Online.Net.Sms
{
	/// <summary>
	/// Abstract class for all device connections via the short message service (SMS)
	/// 
	/// NB! The device must support NMEA.
	/// </summary>
	/// <remarks>To create an instance of a connection,
	/// create a listener and use its <see cref="SmsListener.CreateSmsConnection"/> method.</remarks>
	public abstract class SmsConnection : NmeaConnection
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Null only when no number was given; the MSISDN getter then falls back to parsing null.
		/// </summary>
		private MSISDN? m_msisdn = null;

		/// <summary>
		/// Public constructor
		/// </summary>
		/// <param name="msisdn">MSISDN of the device that participates in this connection</param>
		public SmsConnection(MSISDN msisdn)
		{
			m_msisdn = msisdn;
		}

		/// <summary>
		/// This method is not used with this type of connection and will only log that it was started.
		/// </summary>
		public override void Start()
		{
			m_nlog.Info("Started SmsConnection = {0}", this.GetType().FullName);
		}

		/// <summary>
		/// Abstract method definition for operating system specific things
		/// </summary>
		protected override void DoDispose()
		{
		}

		/// <summary>
		/// Sends the data to the device as an SMS.
		/// </summary>
		/// <param name="arrData">The NMEA data to answer with.</param>
		protected override void DoProtocolToDevice(byte[] arrData)
		{
			// Raw NMEA bytes are wrapped in an SMS addressed to this connection's own number, so
			// replies always go back to the device that opened it.
			SmsMessage msg = new SmsMessage(arrData, this.MSISDN);
			m_SendMessage(msg);
		}

		/// <summary>
		/// Sends the message to the device.
		/// </summary>
		/// <param name="msg">The message to answer with.</param>
		protected override void DoProtocolToDevice(ProviderMessage msg)
		{
			m_SendMessage(msg);
		}

		private void m_SendMessage(ProviderMessage msg)
		{
			// Sending goes through the service-wide provider manager, not through this object, so
			// the connection holds no transport of its own.
			GateApplication goAp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

			goAp.ProviderManager.QueueMessageForSending(msg, this.Device, null);

			// Delivery is checked right after queuing; an error is raised on the connection only
			// when the message carries one, so an undelivered message without an error passes
			// silently.
			if (msg.DeliveryStatus == DeliveryStatus.Delivered)
			{
				// Nice :) 
			}
			else
			{
				if (msg.Error != null)
				{
					TriggerConnectionError(msg.Error);
				}
			}
		}

		public void SmsToDevice(SmsMessage smsMsg, bool bRequiresAck)
		{
			// Guards the one-number-per-connection rule; an SMS for another MSISDN must go through
			// its own connection.
			if (!smsMsg.MSISDN.Equals(MSISDN))
			{
				throw new InvalidOperationException("You may not send SMS to a different number than the connection was created for");
			}

			ProtocolToDevice(smsMsg);
		}

		public MSISDN MSISDN
		{
			get
			{
				if (m_msisdn.HasValue)
				{
					return m_msisdn.Value;
				}
				else
				{
					return MSISDN.Parse(null);
				}
			}
		}

		public override string ClientAddress
		{
			get
			{
				// Unlike the MSISDN getter, this reads the value directly and throws when no
				// number was set.
				return this.m_msisdn.Value.ToString();
			}
		}

		public override string Transport
		{
			get
			{
				return "sms";
			}
		}

		public override bool Equals(object obj)
		{
			bool bRetVal = false;
			if (obj != null)
			{
				// Matches a connection against a bare MSISDN, so lookups by phone number find it;
				// any other object falls back to base equality.
				if (obj.GetType().Equals(typeof(MSISDN)))
				{
					bRetVal = ((MSISDN)obj).Equals(this.MSISDN);
				}
				else
				{
					bRetVal = base.Equals(obj);
				}
			}

			return bRetVal;
		}

		public override string ToString()
		{
			return string.Format("Type = {0}, MSISDN = {1} ",
				this.GetType().FullName,
				m_msisdn.HasValue ? m_msisdn.Value.ToString() : "null");
		}

		/// <summary>
		/// Returns the hashcode of the msisdn
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes by number to stay consistent with the MSISDN branch of Equals.
			return MSISDN.GetHashCode();
		}
	}
}
