using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// Parses the "*...#" dialect that other vendors' firmware of these units sends, the same framing as the
	/// commands the server sends ("*password,210,1#"): "*maker,ID,command,hhmmss,A,ddmm.mmmm,N,dddmm.mmmm,E,
	/// speed (knots),course,ddmmyy,status#". It has no checksum.
	/// </summary>
	public class BelroVel2Parser : Parser
	{
		public BelroVel2Parser()
			: base(new string[] { "*" }, "#")
		{
		}

		protected override Sentence CreateSentence(byte[] arrSentence)
		{
			return new BelroVel2Sentence(arrSentence);
		}

		protected override bool ValidateSentence(byte[] arrData)
		{
			// Needs at least the maker, the ID and the command
			int iCommas = 0;
			foreach (byte b in arrData)
			{
				if (b == (byte)',') iCommas++;
			}
			return iCommas >= 2;
		}

		/// <summary>
		/// The position message in the sentence, null for other messages (replies to commands).
		/// </summary>
		public static BelroVel2Base CreateBase(BelroVel2Sentence sentence)
		{
			BelroVel2Base result = null;
			if (BelroVel2Base.IsPosition(sentence))
			{
				result = new BelroVel2Base(sentence);
			}
			return result;
		}
	}
}
