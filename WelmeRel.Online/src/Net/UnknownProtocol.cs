/*
 * Protocol for unknown connections: a whole message is only logged at Info level, raw bytes are
 * ignored, and its identifier is the fixed string Unknown.
 */
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;

namespace WelmeRel.Online.Net
{
	public class UnknownProtocol : Protocol
	{
		public UnknownProtocol(NmeaConnection conn) : base(conn)
		{
		}

		public override void TranslateFromDevice(ProviderMessage msg)
		{
			NLog.LogManager.GetCurrentClassLogger().Info("Unknown: {0}", msg);
		}

		public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
		{
		}

		public override string StringID
		{
			get
			{
				return "Unknown";
			}
		}
	}
}
