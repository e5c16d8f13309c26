/*
 * Gathers the thresholds for track normalization and FatPoint extraction for one user. GetSettings
 * fills it from several sources: the user record, the device mapper's trip definition, the user's
 * TrackFilterSettings and stored UserSettings. A few filter lengths are fixed in code.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.PostProcessing
{
    /// <summary>
    /// Track normalization and FatPoint extraction related settings
    /// </summary>
    struct TrackNormalizationSettings
    {
		#region Track normalization settings
        public double MaxRadiusThreshold { get; set; }
        public double HeadingChangeThreshold { get; set; }
        public double DistanceRatioThreshold { get; set; }
        public double GpsAccuracy { get; set; }
		public double MaxGpsSpeed { get; set; }
        public int FreakOutFilterLength { get; set; }
        public int UfoPicnicFilterLength { get; set; }
        public double UfoPicnicDistanceRatio { get; set; }
		#endregion

		#region FatPoint related
		/// <summary>
		/// Idle settings. 
		/// </summary>
		public TripDefinitionType TripDefinition { get; set; }
		/// <summary>
		/// Motion
		/// </summary>
		public bool Motion { get; set; }
		/// <summary>
		/// Min time span between two tps
		/// </summary>
		public double MinTimeSpan { get; set; }
		/// <summary>
		/// Min time to identify a stay point 
		/// </summary>
		public double StayPointMinTime { get; set; }
		/// <summary>
		/// Max distance (meter) to identify a stay point 
		/// </summary>
		public double StayPointMaxDistance { get; set; }
		/// <summary>
		/// Max speed to identify a stay point 
		/// </summary>
		public double StayPointMaxSpeed { get; set; }
		/// <summary>
		/// Length of FatPoint mean filter
		/// </summary>
		public int FatFilterLength { get; set; }
		/// <summary>
		/// Min trip length
		/// </summary>
		public double FatPointMinTrip { get; set; }
		/// <summary>
		/// User extended idle settings
		/// </summary>
		public bool ExtendedIdle { get; set; }
		
		/// <summary>
		/// MessageField scripts used when idleeval = script
		/// </summary>
		public List<MessageFieldDictionaryScript> Scripts { get; set; }
		/// <summary>
		/// Output message field/odometer field used when idleeval = script
		/// </summary>
		public MessageField MessageField { get; set; }
		/// <summary>
		/// OdometerEvaluatorFactory turns this value into an evaluator and throws ArgumentException
		/// for a type it does not know.
		/// </summary>
		public OdometerType OdometerType { get; set; }
		/// <summary>
		/// Use or not odometer info in FatPoints
		/// </summary>
		public bool TrustOdometerInFatPoint { get; set; }
		/// <summary>
		/// User the settings belong to
		/// </summary>
		public int UserID { get; set; }

		/// <summary>
		/// Each numeric threshold is taken from the user's TrackFilterSettings first, then from
		/// UserSettings, and is 0 if neither has it. For example, if the filter settings lack
		/// "GpsAccuracy" and the user settings hold 25, the result is 25.
		/// </summary>
		public static TrackNormalizationSettings GetSettings(int iUserID)
		{
			GateUser u = new GateUser(); u.LoadByID(iUserID);

			// A user without filter settings gets a new TrackFilterSettings object, so every
			// threshold comes from the UserSettings fallback.
			TrackFilterSettings settings = u.GetTrackFilterSettings() ?? new TrackFilterSettings();

			// These defaults hold when the user has no device mapper with a trip definition: a 120
			// minimum time span, GPS movement, no extended idle, no scripts and an empty message
			// field.
			double valueSMinTimeSpan = 120;
            TripDefinitionType valueType = TripDefinitionType.GpsMovement;
            bool valueExtended = false;
            List<MessageFieldDictionaryScript> valueScripts = new List<MessageFieldDictionaryScript>();
			MessageField valueMessageField = new MessageField();

			if (u.DeviceMapperWithTripDefinition != null)
			{
				valueSMinTimeSpan = u.DeviceMapperWithTripDefinition.TripDefinition.MinimumIdleTime;
				valueType = u.DeviceMapperWithTripDefinition.TripDefinition.Type;
				valueExtended = u.DeviceMapperWithTripDefinition.TripDefinition.ExtendedIdle;
				valueMessageField = u.DeviceMapperWithTripDefinition.TripDefinition.OutMessageField.Value;

				// Scripts are collected only for script trip definitions. The loop stops at the
				// first script whose output field ID matches, so the list holds at most one entry
				// and stays empty when none match.
				if (valueType == TripDefinitionType.Script)
				{
					foreach (MessageFieldDictionaryScript script in u.DeviceMapperWithTripDefinition.Scripts)
					{
						if (script.OutMessageField.ID == valueMessageField.ID)
						{
							valueScripts.Add(script);
							break;
						}
					}
				}
			}

			UserSettings us = new UserSettings();
			// This loads the same ten keys that the fallbacks below read.
			us.LoadByKey(null, iUserID, new string[] {
				"MaxGpsSpeed",
				"GpsAccuracy",
				"FatFreakDistanceRatio",
				"FatFreakHeadingChange",
				"FatFreakMaxRadius",
				"FatPointMinTrip", 
				"StayPointMinTime", 
				"StayPointMaxDistance", 
				"StayPointMaxSpeed", 
				"FatFreakFilterLength" });

            return new TrackNormalizationSettings
            {
                UserID = iUserID,

                UfoPicnicDistanceRatio = 0.05,
                UfoPicnicFilterLength = 20,
                FreakOutFilterLength = 4,

                MaxGpsSpeed = settings.GetValue<double>("MaxGpsSpeed", (double)us.GetValue("MaxGpsSpeed", null, typeof(double), 0)),
                GpsAccuracy = settings.GetValue<double>("GpsAccuracy", (double)us.GetValue("GpsAccuracy", null, typeof(double), 0)),
                DistanceRatioThreshold = settings.GetValue<double>("FatFreakDistanceRatio", (double)us.GetValue("FatFreakDistanceRatio", null, typeof(double), 0)),
                HeadingChangeThreshold = settings.GetValue<double>("FatFreakHeadingChange", (double)us.GetValue("FatFreakHeadingChange", null, typeof(double), 0)),
                MaxRadiusThreshold = settings.GetValue<double>("FatFreakMaxRadius", (double)us.GetValue("FatFreakMaxRadius", null, typeof(double), 0)),
                
                Motion = u.LifeTrackRecorder.Motion,
                TripDefinition = valueType,
                MinTimeSpan = valueSMinTimeSpan,

                FatPointMinTrip = settings.GetValue<double>("FatPointMinTrip", (double)us.GetValue("FatPointMinTrip", null, typeof(double), 0)),
                StayPointMinTime = settings.GetValue<double>("StayPointMinTime", (double)us.GetValue("StayPointMinTime", null, typeof(double), 0)),
                StayPointMaxDistance = settings.GetValue<double>("StayPointMaxDistance", (double)us.GetValue("StayPointMaxDistance", null, typeof(double), 0)),
                StayPointMaxSpeed = settings.GetValue<double>("StayPointMaxSpeed", (double)us.GetValue("StayPointMaxSpeed", null, typeof(double), 0)),
                FatFilterLength = settings.GetValue<int>("FatFreakFilterLength", (int)us.GetValue("FatFreakFilterLength", null, typeof(int), 0)),
                ExtendedIdle = valueExtended,
                Scripts = valueScripts,
                MessageField = valueMessageField,
                OdometerType = u.OdometerType,
                TrustOdometerInFatPoint = u.TrustOdometerInFatPoint
            };
		}
		#endregion
    }
}
