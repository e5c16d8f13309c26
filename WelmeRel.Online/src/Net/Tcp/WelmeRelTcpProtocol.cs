using Privitix.Nmea;

namespace WelmeRel.Online.Net.Tcp
{
	/// <summary>
	/// The server's own protocol (NMEA sentences plus the $FR... login, command and return
	/// sentences) over a byte stream: WelmeRelTcpConnection, WelmeRelUdpConnection, and the system
	/// device.
	/// </summary>
	public class WelmeRelTcpProtocol : WelmeRelProtocol
	{
		public WelmeRelTcpProtocol(NmeaConnection conn)
			: base(conn)
		{
		}

		/// <summary>
		/// Writes the sentence to the connection as raw bytes; null is ignored.
		/// </summary>
		public override void TranslateToDevice(Sentence sentence)
		{
			if (sentence != null)
			{
				NmeaConnection.ProtocolToDevice(sentence.ToByteArray());
			}
		}
	}
}
