using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A sentence of the TZ-AVL text protocol ("$$" report, see BelroVelReport) or one of its "$T" binary
	/// messages: fields are separated by "|", and the sentence ends with CR LF.
	/// </summary>
	public class BelroVelSentence : Sentence
	{
		public BelroVelSentence(byte[] arrData)
			: base(arrData, new char[] { '|' }, new string[] { "\r\n" })
		{
		}
	}
}
