/*
 * Wraps one received message as a connection: address and transport come from that message,
 * protocol work goes to UnknownProtocol, and any write back to the device throws.
 */
using System;

using Privitix;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.Net
{
	public class UnknownConnection : NmeaConnection
	{
		private ProviderMessage m_msg = null;


		/// <summary>
		/// msg must not be null, because ClientAddress and Transport read straight from it.
		/// </summary>
		public UnknownConnection(ProviderMessage msg)
		{
			m_msg = msg;
		}

		public override void Start()
		{

		}


		protected override Protocol CreateProtocol()
		{
			return new UnknownProtocol(this);
		}


		public override string ClientAddress
		{
			get
			{
				return m_msg.ClientAddress;
			}
		}


		public override string Transport
		{
			get
			{
				return m_msg.Transport;
			}
		}


		protected override void DoProtocolToDevice(byte[] arrData)
		{
			throw new InvalidOperationException("No support to write back messages to unknown devices.");
		}
	}
}
