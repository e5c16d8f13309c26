/*
 * IsCompatible returns false for every message, and MessageFromProvider reuses or starts an
 * UnknownConnection for the message, hands the message to it, then raises UndeliveredMessage.
 * Failures from the connection or from subscribers are logged and never rethrown.
 */
using System;
using System.Net.Sockets;

using NLog;

using Privitix;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Configuration;

namespace WelmeRel.Online.Net
{
	[LoadableAttribute(Installable = true, Description = "Handles unknown messages")]
	public class UnknownMessageListener : MessageListener
	{
		private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public override bool IsCompatible(ProviderMessage message)
		{
			return false;
		}


		public delegate void UndeliveredMessageHandle(ProviderMessage provMessage);


		public event UndeliveredMessageHandle UndeliveredMessage;

		/// <summary>
		/// Each subscriber is invoked on its own, so a throwing handler is logged and the later
		/// handlers still run.
		/// </summary>
		private void m_TriggerUndeliveredMessage(ProviderMessage provMessage)
		{
			if (UndeliveredMessage != null)
			{
				try
				{
					// To handle delegates with more than one registrant
					foreach (UndeliveredMessageHandle del in UndeliveredMessage.GetInvocationList())
					{
						try
						{
							del(provMessage);
						}
						catch (Exception e)
						{
							m_nlog.ErrorException(string.Format("Delegate: {0}, target {1}", del, del.Target), e);
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}


		public override void MessageFromProvider(ProviderMessage message)
		{
			try
			{
				// The as cast treats a connection of another type like no connection, so a new
				// UnknownConnection is created and started for this message.
				UnknownConnection conn = FindConnection(message) as UnknownConnection;
				if (conn == null)
				{
					// Create new one
					conn = new UnknownConnection(message);
					StartConnection(conn);
				}

				conn.DeviceToProtocol(message);

				this.m_TriggerUndeliveredMessage(message);
			}
			catch (Exception e)
			{
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}
		}

		protected override void OnStart()
		{
		}

		protected override void OnStop()
		{
		}

		public override string Transport
		{
			get
			{
				return null;
			}
		}

		public override string ProtocolID
		{
			get
			{
				return "Unknown";
			}
		}

		public override void Install(LoadableType typeInfo)
		{
			// Set before base.Install so the listener is installed in the enabled state.
			this.Enabled = true;
			base.Install(typeInfo);
		}
	}
}
