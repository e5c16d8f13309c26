using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// Parses the text reports that firmware of other vendors sends without the "$$" frame: a line (ending in
	/// CR LF) that starts with the IMEI and holds the fields of BelroVelReport.
	/// </summary>
	public class BelroVel3Parser : Parser
	{
		public BelroVel3Parser()
			: base(new string[] { "" }, "\r\n")
		{
		}

		protected override Sentence CreateSentence(byte[] arrSentence)
		{
			return new BelroVel3Sentence(arrSentence);
		}

		protected override bool ValidateSentence(byte[] arrData)
		{
			// IMEI digits then "|"
			int i = 0;
			while (i < arrData.Length && arrData[i] >= (byte)'0' && arrData[i] <= (byte)'9')
			{
				i++;
			}
			return i >= 8 && i < arrData.Length && arrData[i] == (byte)'|';
		}

		/// <summary>
		/// The report in the sentence, as BelroVelParser.CreateBase; null when it is none.
		/// </summary>
		public static BelroVelBase CreateBase(BelroVel3Sentence sentence)
		{
			return BelroVelParser.CreateBase(sentence);
		}
	}
}
