using System;
using System.Collections.Generic;
using NLog;
using Privitix.Geo;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Tracks;

namespace WelmeRel.Online.Accumulator
{
    /// <summary>
    /// Accumulates the driven distance of a user in meters. With the per-user setting
    /// UseDeviceOdometer the distance is read from the device's odometer records (evaluated by the
    /// user's odometer type), otherwise, and until the device has sent a reading, it is the GPS
    /// distance between valid positions. Every step is multiplied by the per-user DistanceFactor
    /// (calibration, 1 by default); readers of raw track distances apply the same factor.
    /// </summary>
    [Loadable(Installable = true, Description = "Accumulates driven distance")]
    [Serialize]
    public class Odometer : Accumulator
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private static readonly double DEFAULT_DISTANCE_FACTOR = 1d;
        private static readonly double DEFAULT_DISTANCE_FILTER_METERS = 100d;

        private List<SettingDefinition> m_lstDefinedSettings = null;
        private IntervalFilter m_filter = null;

        /// <summary>
        /// Step state between messages: the last valid position and, with UseDeviceOdometer, the
        /// evaluator of the odometer records. Both start again on every start of the accumulator.
        /// </summary>
        private Position m_posLast = null;
        private OdometerEvaluator m_odoEvaluator = null;

        public Odometer()
            : base()
        {
        }

        #region Properties
        public override string UnitName
        {
            get { return "meter"; }
        }

        public override string MeasureKey
        {
            get
            {
                object settingValue = null;
                if (Type != null)
                    settingValue = this.Type.Settings["MeasureKey"];

                if (settingValue == null)
                    settingValue = m_GetDefaultSettingValue("MeasureKey");

                return (string)settingValue;
            }
        }

        public override string ClassNameLocaleKey
        {
            get { return "odometer"; }
        }

        /// <summary>
        /// Calibration factor of this user's odometer; every distance step is multiplied by it.
        /// </summary>
        public double DistanceFactor
        {
            get
            {
                object val = this.Settings["DistanceFactor"];
                if (val == null)
                    val = m_GetDefaultSettingValue("DistanceFactor");
                return Convert.ToDouble(val);
            }
        }

        /// <summary>
        /// Whether the distance is read from the device's odometer records rather than from GPS.
        /// </summary>
        public bool UseDeviceOdometer
        {
            get
            {
                object val = this.Settings["UseDeviceOdometer"];
                if (val == null)
                    val = m_GetDefaultSettingValue("UseDeviceOdometer");
                return Convert.ToBoolean(val);
            }
        }

        /// <summary>
        /// A new value is recorded once the distance since the last recorded value reaches this.
        /// </summary>
        public double DistanceFilter
        {
            get
            {
                object val = null;
                if (Type != null)
                    val = this.Type.Settings["DistanceFilter"];
                if (val == null)
                    val = m_GetDefaultSettingValue("DistanceFilter");
                return Convert.ToDouble(val);
            }
        }

        public override IEnumerable<SettingDefinition> DefinedSettings
        {
            get
            {
                if (m_lstDefinedSettings == null)
                    m_lstDefinedSettings = new List<SettingDefinition>(getDefaultSettings());
                return m_lstDefinedSettings;
            }
        }

        private IEnumerable<SettingDefinition> getDefaultSettings()
        {
            yield return new SettingDefinition("DistanceFilter", "Distance Filter", "Current value is not updated until the change is larger than this", "TRACK_DISTANCE", DEFAULT_DISTANCE_FILTER_METERS, false)
            {
                MinimumValue = 0d,
            };
            yield return new SettingDefinition("MeasureKey", "MeasureKey", "Measure Key", "MeasureKey", "TRACK_DISTANCE", false);
            yield return new SettingDefinition("DistanceFactor", "Distance Factor", "Every distance is multiplied by this calibration factor", null, DEFAULT_DISTANCE_FACTOR, true)
            {
                MinimumValue = 0d,
            };
            yield return new SettingDefinition("UseDeviceOdometer", "Use Device Odometer", "Take the distance from the device's odometer instead of GPS positions", null, false, true);
        }

        protected object m_GetDefaultSettingValue(string strSettingName)
        {
            foreach (SettingDefinition def in this.DefinedSettings)
            {
                if (def.Name == strSettingName)
                    return def.DefaultValue;
            }

            return null;
        }

        public override RecordingFilter Filter
        {
            get
            {
                if (m_filter == null)
                    m_filter = new IntervalFilter(this, this.DistanceFilter);

                return m_filter;
            }
        }
        #endregion

        #region Recording
        protected override void DoStart(AccumulatorManager recorder, NmeaConnection connection)
        {
            // The device's last known position is where the next step starts from.
            m_posLast = null;
            Device device = connection.Device;
            if (device != null && !TrackPoint.IsNullOrEmpty(device.TrackPoint) && device.TrackPoint.Valid)
            {
                m_posLast = device.TrackPoint.Position;
            }
            m_odoEvaluator = m_CreateEvaluator();

            connection.GateMessageFiltered += OnGateMessageProcessed;
        }

        protected override void DoStop(AccumulatorManager recorder, NmeaConnection connection)
        {
            connection.GateMessageFiltered -= OnGateMessageProcessed;
        }

        /// <summary>
        /// Messages at or before the latest recorded time are history and are not counted.
        /// </summary>
        protected virtual void OnGateMessageProcessed(NmeaConnection nmeaConn, GateMessageWriter message)
        {
            if (message.TrackPoint == null || WriterDAO.AccumulatorInfo.MaxTime >= message.TrackPoint.UTC)
            {
                return;
            }

            m_accumulateMessage(message.ToGateMessage());
            this.Update();

            // The message carries the live value; it is not stored as a record of its own.
            var recordDistance = GateMessageRecord.NewRecord(this.Type.MessageField, LatestValue + GetAccumulatedDelta());
            message.AddRecord(recordDistance);
            recordDistance.SaveFlag = false;
            recordDistance.Piggybacking = true;
        }

        /// <summary>
        /// Without UseDeviceOdometer there is no evaluator and only GPS distance counts.
        /// </summary>
        private OdometerEvaluator m_CreateEvaluator()
        {
            OdometerEvaluator evaluator = null;
            if (UseDeviceOdometer)
            {
                GateUser user = new GateUser();
                user.LoadByID(this.UserID);
                evaluator = OdometerEvaluatorFactory.GetOdometerEvaluator(user.OdometerType);
            }
            return evaluator;
        }

        /// <summary>
        /// Adds the step since the previous message: the odometer distance once the device has
        /// given one, the GPS distance from the last valid position otherwise.
        /// </summary>
        private void m_accumulateMessage(GateMessage message)
        {
            TrackPoint tp = message.TrackPoint;
            double dblStep = 0d;
            bool bValid = !TrackPoint.IsNullOrEmpty(tp) && tp.Valid;

            if (bValid && !Position.IsNullOrEmpty(m_posLast))
            {
                dblStep = m_posLast.Distance(tp.Position);
            }

            if (m_odoEvaluator != null)
            {
                m_odoEvaluator.EvaluateNext(message);
                if (m_odoEvaluator.UseOdometer)
                {
                    dblStep = m_odoEvaluator.Distance;
                }
            }

            if (bValid)
            {
                m_posLast = tp.Position;
            }

            AddValue(LatestValue + dblStep * DistanceFactor, tp.UTC, false);
        }
        #endregion

        /// <summary>
        /// Starts the odometer at dblInitValue at the given time and adds the distance of every
        /// track of the user since then, in time order.
        /// </summary>
        public override void Initiate(double dblInitValue, DateTime time, LongTaskProgressDelegate progress)
        {
            LatestRecorderValue = 0;
            LatestValue = 0;

            // Clear previous data
            AccumulatorInfoID = 0;
            this.DaoBaseObject.ExecuteNonQuery("DELETE FROM accumulator_info WHERE accumulator_id = " + this.ID.ToString());

            Correct(dblInitValue, time);

            FatFreakReader reader = new FatFreakReader();
            List<TrackInfoBag> lstTrackInfos = new List<TrackInfoBag>(reader.GetTrackInfoByUser(new int[] { this.UserID }, time, DateTime.MaxValue));
            lstTrackInfos.Sort((left, right) => left.BoundingBox.MinTime.CompareTo(right.BoundingBox.MinTime));

            m_posLast = null;
            m_odoEvaluator = m_CreateEvaluator();

            int completed = 0;
            foreach (TrackInfoBag trackInfo in lstTrackInfos)
            {
                GateMessageReader messageReader = new GateMessageReader();
                IEnumerable<GateMessage> messages = messageReader.GetGateMessageByTrackInfo(trackInfo.ID, time, DateTime.MaxValue, false);
                messages = GateMessageReader.EmulateMessageRecords(messages, new Dictionary<int, GateMessageRecord>());

                // A message at the time of the initial value only sets the start position, since
                // AddValue ignores readings at or before the latest recorded time.
                foreach (GateMessage message in messages)
                {
                    m_accumulateMessage(message);
                }

                progress(lstTrackInfos.Count, ++completed, completed == lstTrackInfos.Count ? "Completed" : "tracks calculated", null);
            }
            m_nlog.Info("Odometer {0} initiated to {1} at {2} over {3} tracks", this.ID, dblInitValue, time, lstTrackInfos.Count);
            this.Update();
            this.UpdateCurrentvalue();
        }
    }
}
