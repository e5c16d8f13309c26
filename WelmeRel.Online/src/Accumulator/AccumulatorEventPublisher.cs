/*
 * Describes an accumulator correction event: which accumulator, which user, when, and of what
 * kind. Accumulator.CorrectDelta signals it only for user corrections, with the delta as payload.
 */
using System;
using Privitix.ObjectEvent;

namespace WelmeRel.Online.Accumulator
{
	/// <summary>
	/// Summary description for AccumulatorEventPublisher.
	/// </summary>
	public class AccumulatorEventPublisher : IPublisher
	{
		public AccumulatorEventPublisher(int iAccumulatorID, int iUserID, DateTime dtTime, CorrectionKind kind)
		{
			this.AccumulatorID = iAccumulatorID;
			this.UserID = iUserID;
			this.Time = dtTime;
			this.DeltaKind = kind;
		}

		// Implements IPublisher interface
		public int ID { get; set; }

		public int AccumulatorID { get; set; }

		public int UserID { get; set; }

		public DateTime Time { get; set; }

		public CorrectionKind DeltaKind { get; set; }

		/// <summary>
		/// Event name that ObjectEventManager.Signal receives when a user correction is applied.
		/// </summary>
		public static readonly string CORRECTED = "Calibrate";
	}
}
