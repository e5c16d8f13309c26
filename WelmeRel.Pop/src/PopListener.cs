using System;
using Privitix.Message;
using NLog;
using WelmeRel.Online.Net;

namespace WelmeRel.Pop
{
	/// <summary>
	/// The PopListener polling the mail server for new messages and creates
	/// connection for them. Override FindConnection() to customize a server's
	/// connection caching behaviour.
	/// </summary>
	public abstract class PopListener : MessageListener
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public override string Transport
		{
			get { return "email"; }
		}

        /// <summary>
        /// Creates a new NmeaConnection for the PopListener.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>A not null NmeaConnection</returns>
        protected abstract NmeaConnection CreateConnection(ProviderMessage message);

		/// <summary>
		/// Returns an existing connection for the provided message otherwise null if
		/// none exists.
		/// </summary>
        /// <param name="message"></param>
		/// <returns>An existing connection or null</returns>
		protected virtual NmeaConnection FindConnection(ProviderMessage message)
		{
			// The client address is cast to object so the call binds to the base lookup overload
			// rather than recursing into this virtual method.
			return FindConnection((object)message.ClientAddress);
		}
		
		/// <summary>
		/// Recieves a email from the message provider and creates an NMEA device if
		/// required and forwards the NMEA sentences.
		/// </summary>
		/// <param name="message"></param>
		public override void MessageFromProvider(ProviderMessage message)
		{
            try
            {
                // Find an existing client connection
                NmeaConnection connection = FindConnection(message);
                // CreateConnection is expected to return non-null; a null here fails on the log
                // call's ToString-free concatenation only later, at StartConnectionRoundTrip.
                if (connection == null)
                {
                    // Create a new connection
                    connection = CreateConnection(message);
                    m_nlog.Info("Starting new connection: " + connection);

                    StartConnection(connection);
                }

                // EndConnectionRoundTrip runs even when DeviceToProtocol throws, so every started
                // round trip is closed before the exception reaches the caller.
                try
                {
                    connection.StartConnectionRoundTrip();
                    connection.DeviceToProtocol(message);
                }
                finally
                {
                    connection.EndConnectionRoundTrip();
                }
            }
            catch (Exception)
            {
                // Let parent catch and log
                throw;
            }
		}

        private void m_InfoLog(Exception ex)
        {
            m_nlog.InfoException(ex.GetType().ToString(), ex);
        }
	}
}
