using Privitix.Geo;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.PostProcessing
{
	/// <summary>
	/// Base of the odometer evaluators (one per odometer type, see OdometerEvaluatorFactory). The
	/// messages of a track are fed in time order; after each EvaluateNext, Distance holds the
	/// distance since the previous message as read from the device's odometer records.
	/// UseOdometer turns true once a message carried a usable reading; until then callers use the
	/// GPS distance instead.
	/// </summary>
	public abstract class OdometerEvaluator
	{
		/// <summary>
		/// Distance since the previous message, set by EvaluateNext.
		/// </summary>
		public double Distance { get; protected set; }

		/// <summary>
		/// True once any message evaluated since the last Reset carried an odometer reading.
		/// </summary>
		public bool UseOdometer { get; protected set; }

		/// <summary>
		/// The last valid track point of a message that carried an odometer record.
		/// </summary>
		protected TrackPoint LastTPwithOdo { get; set; }

		/// <summary>
		/// The last accumulated odometer reading taken, 0 when none yet.
		/// </summary>
		protected double LastOdoAcc { get; set; }

		/// <summary>
		/// The accumulated odometer reading taken before LastOdoAcc.
		/// </summary>
		protected double SecondLastOdoAcc { get; set; }

		/// <summary>
		/// Evaluates the next message of the track and sets Distance.
		/// </summary>
		/// <param name="gmOriginal">Message to evaluate</param>
		public abstract void EvaluateNext(GateMessage gmOriginal);

		/// <summary>
		/// Forgets every message evaluated so far, so the next message is evaluated as the first
		/// one of a new track or trip.
		/// </summary>
		public virtual void Reset()
		{
			Distance = 0;
			UseOdometer = false;
			LastTPwithOdo = null;
			LastOdoAcc = 0;
			SecondLastOdoAcc = 0;
		}
	}
}
