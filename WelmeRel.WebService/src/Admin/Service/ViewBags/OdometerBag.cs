/*
 * Carries an odometer's values between the admin pages and the service as a serializable view bag,
 * and checks a new reading before it is saved. Validate runs its lookups only when CheckValid and
 * Edit are both set and ID is positive, and yields at most one warning. Empty builds the default
 * instance for a new entry.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Validation;
using Privitix.Web;
using WelmeRel.Online.Accumulator;

namespace WelmeRel.Admin.Service.ViewBags
{
	[SerializeAttribute()]
	public class OdometerBag : ViewBag
	{
		public OdometerBag()
		{
		}

		[SerializeAttribute("id")]
		public int ID { get; set; }
		
		[SerializeAttribute()]
		public double CurrentValue { get; set; }
		
		[SerializeAttribute()]
		public DateTime CurrentValueTime { get; set; }

		[SerializeAttribute()]
		public string LocaleKey { get; set; }

		[SerializeAttribute()]
		public double LatestEntry { get; set; }

		[SerializeAttribute()]
		public DateTime LatestEntryTime { get; set; }

		[SerializeAttribute()]
		public double DistanceFactor { get; set; }
		
		[SerializeAttribute()]
		public bool Edit { get; set; }
		
		[SerializeAttribute()]
		public bool CheckValid { get; set; }
		
		[SerializeAttribute()]
		public int ErrorCode { get; set; }

		[CustomValidationAttribute()]
		public IEnumerable<ValidationError> Validate()
		{
			if (CheckValid && Edit) // save new odometer
			{
				// A non-positive ID, such as the 0 that Empty sets, skips the lookups, so an
				// odometer that is not stored yet gets no warnings.
				if (ID > 0)
				{
					AccumulatorDataReader accReader = new AccumulatorDataReader();
					// Both checks below treat a TimeStamp of DateTime.MinValue as no entry found.
					AccumulatorData anAccumulatorValue = accReader.GetValue(ID, CurrentValueTime);
					if (anAccumulatorValue.TimeStamp == DateTime.MinValue) // No previous value exists before this date
					{
						ValidationError ve = new ValidationError("Value prior to first warning", "odometerWarning");
						ve.Severity = Severity.Warn;
						ve.ErrorCode = 1;
						yield return ve;
					}
					else if (accReader.GetNextCorrection(ID, CurrentValueTime, CorrectionKind.User).TimeStamp > DateTime.MinValue) // this value might overwrite a manual created value: alert user
					{
						// This is reached only when an earlier value exists, so a reading gets
						// either code 1 or code 2, never both.
						ValidationError ve = new ValidationError("Value prior to other warning", "odometerWarning");
						ve.Severity = Severity.Warn;
						ve.ErrorCode = 2;
						yield return ve;
					}
				}
			}
			yield break;
		}

		public static OdometerBag Empty
		{
			get
			{
				OdometerBag odometer = new OdometerBag();
				odometer.ID = 0;
				odometer.CurrentValue = 0;
				odometer.CurrentValueTime = DateTime.UtcNow;
				odometer.LocaleKey = string.Empty;
				odometer.LatestEntry = 0;
				// MinValue marks that no latest entry is known yet.
				odometer.LatestEntryTime = DateTime.MinValue;
				odometer.DistanceFactor = 1;
				odometer.Edit = false;
				// CheckValid starts true, so Validate runs its checks once Edit is turned on.
				odometer.CheckValid = true;
				return odometer;
			}
		}
	}
}
