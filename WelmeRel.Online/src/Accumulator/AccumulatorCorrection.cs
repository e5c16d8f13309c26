/*
 * Holds one correction: the data row it applies to, the delta, its time and its kind. The
 * constructor sets all of them, and the setters are private.
 */
namespace WelmeRel.Online.Accumulator
{
	using System;

	public class AccumulatorCorrection
	{
		public AccumulatorCorrection(long dataID, double dCorrection, DateTime dt, CorrectionKind kind)
		{
			this.DataID = dataID;
			this.Correction = dCorrection;
			this.Timestamp = dt;
			this.Kind = kind;
		}

		public long DataID { get; private set; }
		public double Correction { get; private set; }
		public DateTime Timestamp { get; private set; }
		public CorrectionKind Kind { get; private set; }
	}
}
