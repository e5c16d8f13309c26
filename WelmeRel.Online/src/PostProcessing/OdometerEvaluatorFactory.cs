using System;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.PostProcessing
{
	/// <summary>
	/// Creates the odometer evaluator for an odometer type
	/// </summary>
	static class OdometerEvaluatorFactory
	{
		/// <summary>
		/// Gets a new evaluator for the given odometer type
		/// </summary>
		/// <param name="type">Odometer type</param>
		/// <returns>Odometer evaluator</returns>
		public static OdometerEvaluator GetOdometerEvaluator(OdometerType type)
		{
			switch (type)
			{
				case OdometerType.DeltaOdometer:
					return new DeltaOdometerEvaluator();
				case OdometerType.GpsDistance:
					return new GpsDistanceOdometerEvaluator();
				case OdometerType.OdometerAcc:
					return new OdometerAccOdometerEvaluator();
				default:
					// Any odometer type without an evaluator fails here instead of silently
					// measuring nothing.
					throw new ArgumentException("Unknown Odometer type " + type);
			}
		}
	}
}
