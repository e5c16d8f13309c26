using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// RedView sentence: NMEA framing ('$', ',' separated fields, '*' and XOR checksum) with the
	/// device ID in field 1.
	/// </summary>
	public class RedViewSentence : Sentence
	{
		public RedViewSentence(byte[] arrData)
			: base(arrData, true)
		{
		}

		public string ID
		{
			get { return GetField(1); }
		}
	}
}
