/*
 * Builds a "_RefreshAccumulators" command carrying two FRVAL sentences, UserID first and AccID
 * second.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Accumulator.Command
{
	public class RefreshAccumulatorCmdBuilder : FRCMD
	{
		public RefreshAccumulatorCmdBuilder(int iUserID, int iAccID) : base(null, "_RefreshAccumulators", ParameterType.Nmea, 0)
		{
			FRVAL val = new FRVAL("UserID", iUserID);
			AddSentence(val);
            FRVAL val2 = new FRVAL("AccID", iAccID);
            AddSentence(val2);

		}
	}
}
