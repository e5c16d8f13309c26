using WelmeRel.Online.Message;

namespace WelmeRel.Online.PostProcessing
{
	/// <summary>
	/// Evaluates distance from the accumulated odometer value of each message
	/// </summary>
	class OdometerAccOdometerEvaluator : OdometerEvaluator
	{
		/// <summary>
		/// Evaluates the distance since the previous message
		/// </summary>
		/// <param name="gmOriginal">Message to evaluate</param>
		public override void EvaluateNext(GateMessage gmOriginal)
		{
			// Reset first so a message without a usable reading reports no distance rather than
			// the previous one.
			Distance = 0;

			GateMessageRecord record = gmOriginal.GetRecord("OdometerAcc");
			if (record != null)
			{
				double dblOdoAcc = (double)record.RecordData.Data;
				// Zero or negative readings are ignored entirely and do not move LastOdoAcc.
				if (dblOdoAcc > 0)
				{
					UseOdometer = true;

					// The first reading only sets the baseline; a falling reading yields no
					// distance but still becomes the new baseline.
					if (LastOdoAcc != 0 && dblOdoAcc > LastOdoAcc)
					{
						// A rise back over the value before a dip is no driven distance
						bool bRecovered = LastOdoAcc < SecondLastOdoAcc && dblOdoAcc >= SecondLastOdoAcc;
						if (!bRecovered)
						{
							Distance = dblOdoAcc - LastOdoAcc;
						}
					}

					// Worked numbers: readings 100, 90, 105 give 0 at 90 and 0 at 105, since 105
					// passes the 100 held before the dip.
					SecondLastOdoAcc = LastOdoAcc;
					LastOdoAcc = dblOdoAcc;
				}
			}
		}
	}
}
