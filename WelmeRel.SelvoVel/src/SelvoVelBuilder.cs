/*
 * Frames SelvoVel sentences with a fixed three-byte prefix and no checksum, adding a one-byte
 * postfix only in GPRS mode; CreateSentence passes each raw sentence to SelvoVelSentence.
 */
using Privitix.Nmea;

namespace WelmeRel.SelvoVel
{
	public class SelvoVelBuilder : SentenceBuilder
	{
		private bool m_bGPRS = false;

		public SelvoVelBuilder(bool bGPRS)
		{
			m_bGPRS = bGPRS;
		}

		protected override Sentence CreateSentence(byte[] arrSentence)
		{
			byte[] arrSymbol = arrSentence;
			// GPRS mode passes "\r" as an extra terminator list; otherwise null.
			string[] arrNull = ((m_bGPRS == false) ? (null) : (new string[] { "\r" }));
			return new SelvoVelSentence(arrSymbol, arrNull);
		}


		protected override byte[] GetPostfix()
		{
			if (m_bGPRS == true)
				return new byte[] { 0x0D };
			else
				return null;
		}

		protected override byte[] GetPrefix()
		{
			return new byte[] { 0x30, 0x35, 0x2A };
		}

		protected override bool HasChecksum()
		{
			return false;
		}
	}

}
