using Privitix.Nmea;

namespace WelmeRel.Online.Accumulator.Command
{
	public class CleanupAccumulatorCmdBuilder : FRCMD
	{
		/// <summary>
		/// The accumulator ID follows as an FRVAL sentence; the route decides where the command is delivered.
		/// </summary>
		public CleanupAccumulatorCmdBuilder(int iAccumulatorID, ROUTE route) : base(null, "_CleanupAccumulator", ParameterType.Nmea, 0)
		{
			SetRoute(route);

			FRVAL value = new FRVAL("AccumulatorID", iAccumulatorID);
			AddSentence(value);
		}
	}
}
