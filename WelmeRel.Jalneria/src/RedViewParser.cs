using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Cuts RedView sentences ("$RV" ... "*hh" CR LF) out of the stream; the NMEA checksum must
	/// match.
	/// </summary>
	public class RedViewParser : Parser
	{
		public RedViewParser()
			: base(new string[] { "$RV" }, "\r\n")
		{
		}

		protected override Sentence CreateSentence(byte[] arrSentence)
		{
			return new RedViewSentence(arrSentence);
		}

		/// <summary>
		/// Returns null for sentences that are not position reports.
		/// </summary>
		public static RedViewBase CreateBase(RedViewSentence sen)
		{
			RedViewBase data = null;
			if (RedViewBase.IsReport(sen))
			{
				data = new RedViewBase(sen);
			}
			return data;
		}
	}
}
