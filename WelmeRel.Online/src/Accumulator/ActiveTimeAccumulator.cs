/*
 * Adds up the seconds during which a boolean input field is true and keeps that total as the
 * accumulator value. Live gate messages pass through OnGateMessageProcessed. A newer message adds
 * the time elapsed since ActiveSince, which is kept in CustomState. An older message only marks
 * the stored accumulator info for its period as dirty. On the first save, Update subscribes the
 * accumulator to the user's TRACK_PROCESSED events, and OnEvent then replays a dirty track through
 * OnTrackProcessed, correcting the total when it drifts by more than TimeFilter. Initiate rebuilds
 * the total from scratch by replaying every track from a given time. Each setting is read from
 * Type.Settings and falls back to the default in DefinedSettings.
 */
using System.Collections.Generic;
using System;
using Privitix.Reflection;
using System.Globalization;
using WelmeRel.Online.Message;
using Privitix.Message;
using WelmeRel.Tracks;
using WelmeRel.Online.PostProcessing;
using Privitix.DAO;
using Privitix.Serialization;
using WelmeRel.Online.Accumulator.DAO;
using Privitix.ObjectEvent;
using WelmeRel.Online.Net;
using NLog;
namespace WelmeRel.Online.Accumulator
{
    /// <summary>
    /// Definition of a generator of true/false values that its time duration should be registered
    /// </summary>
    [Privitix.Reflection.LoadableAttribute(Installable = true, Description = "Accumulates boolean record active time")]
    [SerializeAttribute]
    public class ActiveTimeAccumulator : Accumulator, ISubscriber
    {
        /// <summary>
        /// One logger shared by all instances; used for dirty marking, track recalculation and
        /// event errors.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public ActiveTimeAccumulator()
            : base()
        {

        }


        /// <summary>
        /// Measure key of this accumulator, ex.Time.Hour
        /// </summary>
        public override string MeasureKey
        {
            get
            {
                // Unlike the other setting getters, this one tolerates a null Type and then goes
                // straight to the default definition.
                object settingValue = null;
                if (Type != null)
                    settingValue = this.Type.Settings["MeasureKey"];

                if (settingValue == null)
                    settingValue = m_GetDefaultSettingValue("MeasureKey");

                // Returns null if neither the type settings nor the definitions supply a
                // MeasureKey.
                return (string)settingValue;
            }
        }

        public override string UnitName
        {
            get
            {
                // Matches the unit row that ExecuteUpgrade inserts with unit_name 'second'.
                return "second";
            }
        }

        public override string ClassNameLocaleKey { get { return "active time"; } }


        /// <summary>
        /// Mark that active is true since this date
        /// </summary>
        protected DateTime? ActiveSince
        {
            // A null CustomState means the input is currently not active, so no time is running.
            get
            {
                if (CustomState == null)
                    return null;

                DateTime time = new DateTime();
                // Parsed with the round-trip "o" format written by the setter, assuming UTC when
                // no offset is present; an unparsable state throws FormatException instead of
                // returning null.
                if (!DateTime.TryParseExact(CustomState, "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out time))
                    throw new FormatException("'" + CustomState + "' is not recognized as DateTime");
                return time.ToUniversalTime();
            }
            set
            {
                // Stored as an invariant "o" string so that the getter can parse the exact value
                // back.
                if (value.HasValue == false)
                    CustomState = null;
                else
                    CustomState = value.Value.ToString("o", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Six minutes; also the IntervalFilter threshold and the minimum difference that triggers
        /// a correction.
        /// </summary>
        private static readonly double DEFAULT_TIME_FILTER_SECONDS = 6 * 60;
        /// <summary>
        /// Used as the MinimumValue of the TimeFilter setting definition.
        /// </summary>
        private static readonly double MINIMUM_TIME_FILTER_SECONDS = 1 * 60;
        /// <summary>
        /// A value of 0 makes getDelta skip its gap check, so any gap between messages is counted.
        /// </summary>
        private static readonly double DEFAULT_MAX_TIME_BETWEEN_GATEMESSAGES_SECONDS = 0; // 0 = no limit

        /// <summary>
        /// Built once on first access of Filter, so it keeps the TimeFilter value read at that
        /// moment.
        /// </summary>
        IntervalFilter m_filter;
        /// <summary>
        /// Cache filled on first access of DefinedSettings.
        /// </summary>
        List<SettingDefinition> m_lstDefinedSettings = null;

        protected override void DoStart(AccumulatorManager recorder, NmeaConnection connection)
        {
            // DoStop removes this same handler, so both must name the same method.
            connection.GateMessageFiltered += OnGateMessageProcessed;
        }


        protected override void DoStop(AccumulatorManager recorder, NmeaConnection connection)
        {
            connection.GateMessageFiltered -= OnGateMessageProcessed;
        }

        /// <summary>
        /// Routes each filtered message: newer messages accumulate and are stamped with the running
        /// total, and older ones only mark their period dirty.
        /// </summary>
        protected virtual void OnGateMessageProcessed(NmeaConnection nmeaConn, GateMessageWriter message)
        {
            if (IsHistory(message) == false)
            {
                OnGateMessageProcessedNonHistorical(nmeaConn, message);
                // Persists the accumulated value and ActiveSince before the output record is
                // built.
                this.Update();

                // Attaches the current total, including GetAccumulatedDelta, to the message under
                // this accumulator's message field. SaveFlag and Piggybacking are set on the same
                // record object after it is added.
                var recordDistance = GateMessageRecord.NewRecord(this.Type.MessageField, LatestValue + GetAccumulatedDelta());
                message.AddRecord(recordDistance);
                recordDistance.SaveFlag = false;
                recordDistance.Piggybacking = true;
            }
            else
                OnGateMessageProcessedHistorical(nmeaConn, message);
        }

        protected virtual bool IsHistory(GateMessageWriter message)
        {
            // A message is historical when its UTC time is not later than the newest time already
            // recorded; an equal timestamp also counts as history.
            return WriterDAO.AccumulatorInfo.MaxTime >= message.TrackPoint.UTC;
        }

        protected virtual void OnGateMessageProcessedNonHistorical(NmeaConnection nmeaConn, GateMessageWriter message)
        {
            m_accumulateMessage(message.ToGateMessage());
        }

        protected virtual void OnGateMessageProcessedHistorical(NmeaConnection nmeaConn, GateMessageWriter message)
        {
            // Only flags the period for recalculation; the real recount happens later in
            // OnTrackProcessed.
            using (AutoTransaction trans = new AutoTransaction())
            {
                AccumulatorInfoWriterDAOSQL ai = new AccumulatorInfoWriterDAOSQL();
                ai.LoadByAccumulatorAndTimestamp(this.ID, message.TrackPoint.UTC);

                // If not found (ID==0), the system is probably recording in an old history, which is not recorded anymore
                if (ai.ID > 0 && !ai.Dirty)
                {
                    m_nlog.Info("Marking accumulator_info_id={0} ({1} - {2}) as dirty (message timestamp {3})", ai.ID, ai.MinTimestamp, ai.MaxTimestamp, message.TrackPoint.UTC);
                    ai.Dirty = true;
                    ai.Update();
                }

                // Commits even when no row was found or the row was already dirty.
                trans.Commit();
            }
        }

        /// <summary>
        /// A missing record or missing data returns bDefault. Callers pass "currently active" as
        /// bDefault, so a message without the input keeps the previous state.
        /// </summary>
        private bool getActive(GateMessage message, bool bDefault)
        {
            GateMessageRecord rds = message.GetRecord(this.InputName);

            if (rds == null || rds.RecordData == null || rds.RecordData.Data == null)
            {
                return bDefault;
            }

            return Convert.ToBoolean(rds.RecordData.Data);
        }


        /// <summary>
        /// Returns the seconds since activeSince, or 0 when inactive. Example with
        /// AssumeFalseMessageInterval 600, active since 10:00:00 and a message at 10:15:00: delta
        /// 900 exceeds 600, so the whole gap is dropped and 0 is returned.
        /// </summary>
        private double getDelta(DateTime? activeSince, GateMessage message)
        {
            double delta = 0;

            if (activeSince.HasValue)
            {
                delta = (message.TrackPoint.UTC - activeSince.Value).TotalSeconds;
            }

            if (AssumeFalseMessageInterval > 0 && delta > AssumeFalseMessageInterval)
            {
                delta = 0;
            }

            return delta;
        }


        private void m_accumulateMessage(GateMessage message)
        {
            double dblDelta = getDelta(this.ActiveSince, message);
            AddValue(LatestValue + dblDelta, message.TrackPoint.UTC, false);

            // A false message ends the active span; a true one restarts it at this message's time.
            this.ActiveSince = getActive(message, this.ActiveSince.HasValue) ? new DateTime?(message.TrackPoint.UTC) : null;
        }


        /// <summary>
        /// Recounts a processed track and corrects the stored total if the recount differs by more
        /// than TimeFilter, then clears the dirty flag.
        /// </summary>
        protected virtual void OnTrackProcessed(TrackInfoBag trackInfo)
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                // Data is too old for recalculation, or inside area already recalculated
                AccumulatorInfoWriterDAOSQL aiWriter = new AccumulatorInfoWriterDAOSQL();
                // Uses the info row covering the track's first timestamp to decide whether this
                // track needs a recount.
                aiWriter.LoadByAccumulatorAndTimestamp(this.ID, trackInfo.BoundingBox.MinTime);

                if (aiWriter.ID == 0 || aiWriter.Dirty == false) // No recalculation is needed (already updated in this recalculation), or no info found (message too old)
                {
                    m_nlog.Info("Track {0} not dirty regarding accumulator {1}: not processing", trackInfo.ID, this.ID);
                    return;
                }

                m_nlog.Info("Processing track {0} for accumulator {1} (AccumulatorInfo ID={2}, {3} - {4})",
                    trackInfo.ID,
                    this.ID,
                    aiWriter.ID, aiWriter.MinTimestamp, aiWriter.MaxTimestamp);



                // Get the latest value in terms of the new scrip
                AccumulatorDataReader dataReader = new AccumulatorDataReader();
                // Stored total at the track's start; a MinValue timestamp means nothing was
                // stored, so 0 is used instead.
                AccumulatorData latestAccDataOld = dataReader.GetValue(this.ID, trackInfo.BoundingBox.MinTime);

                double dblAccValue = latestAccDataOld.TimeStamp > DateTime.MinValue ? latestAccDataOld.Value : 0;


                double dblNewValue = dblAccValue;

                // Recalculate the active-time since trackInfo.BoundingBox.MinTime  until the next location where the recording state changed

                // NOTE: Different calculated value can still be 0 if the accumulator was never active in this interval

                DateTime? activeSince = null;

                GateMessageReader messageReader = new GateMessageReader();
                // Reads every message of the track, not limited to a time range.
                IEnumerable<GateMessage> messages = messageReader.GetGateMessageByTrackInfo(trackInfo.ID, DateTime.MinValue, DateTime.MaxValue, false);
                messages = GateMessageReader.EmulateMessageRecords(messages, new Dictionary<int, GateMessageRecord>());

                List<MessageFieldDictionaryScript> lstFieldScripts = FieldScriptEvaluator.GetFieldScriptsByUser(trackInfo.OwnerId);
                // Keeps only the user's field scripts whose output field name equals InputName, so
                // the input is recomputed from the current scripts.
                lstFieldScripts.RemoveAll(s => string.Compare(s.OutMessageField.Name, this.InputName) != 0);
                if (lstFieldScripts.Count > 0)
                {
                    FieldScriptEvaluator cm = new FieldScriptEvaluator();
                    messages = cm.Run(messages, lstFieldScripts);
                }

                GateMessage lastMessage = null;
                // Same step as m_accumulateMessage, but applied to the local activeSince and
                // dblNewValue, so the live state is left untouched. Because activeSince starts
                // null, time before the track's first message is not counted.
                foreach (GateMessage message in messages)
                {
                    dblNewValue += getDelta(activeSince, message);
                    activeSince = getActive(message, activeSince.HasValue) ? new DateTime?(message.TrackPoint.UTC) : null;
                    lastMessage = message;
                }

                // Get current value in terms of the previous/incorrect script
                if (lastMessage == null)
                    return;
                DateTime latestMessageUTC = lastMessage.TrackPoint.UTC;

                // Stored total at the track's last message, which is compared against the recount.
                AccumulatorData latestAccDataNew = dataReader.GetValue(this.ID, latestMessageUTC);
                double dblAccValueNew = latestAccDataNew.TimeStamp > DateTime.MinValue ? latestAccDataNew.Value : 0;

                double dblDiffValue = dblNewValue - dblAccValueNew;
                double dblDiffFilter = this.TimeFilter;
                // Corrects only when the absolute difference is greater than TimeFilter. Example
                // with TimeFilter 360 and a recount of 7200: a stored 6900 gives a diff of 300, so
                // no correction; a stored 6700 gives 500, so it is corrected to 7200.
                if (Math.Abs(dblDiffValue) > dblDiffFilter)
                {
                    m_nlog.Info("Processed track {0} for accumulator {1}: correction value={2} (diff={3}) at {4}", trackInfo.ID, this.ID, dblNewValue, dblDiffValue, latestMessageUTC);
                    Correct(dblNewValue, latestMessageUTC, CorrectionKind.System);
                }
                else
                {
                    m_nlog.Info("Processed track {0} for accumulator {1}: no correction made", trackInfo.ID, this.ID);
                }


                // Change dirty state
                aiWriter.Dirty = false;
                // Dirty is cleared whether or not a correction was made, so the same period is not
                // recounted again.
                aiWriter.Update();

                trans.Commit();
            }
        }


        public double TimeFilter
        {
            get
            {
                // Requires a non-null Type; the stored value must be a boxed double, or the cast
                // throws.
                object val = this.Type.Settings["TimeFilter"];
                if (val == null)
                    val = m_GetDefaultSettingValue("TimeFilter");
                return (double)val;
            }
        }

        public string InputName
        {
            get
            {
                // Names the boolean message field whose true time is measured; getActive and the
                // script filter both use it.
                object val = this.Type.Settings["InputName"];
                if (val == null)
                    val = m_GetDefaultSettingValue("InputName");
                return (string)val;
            }
        }

        public double AssumeFalseMessageInterval
        {
            get
            {
                // Seconds; read on every getDelta call.
                object val = this.Type.Settings["AssumeFalseMessageInterval"];
                if (val == null)
                    val = m_GetDefaultSettingValue("AssumeFalseMessageInterval");
                return (double)val;
            }
        }

        public override IEnumerable<SettingDefinition> DefinedSettings
        {
            get
            {
                // The definitions, including the field lookup for InputName, are built only once
                // per instance.
                if (m_lstDefinedSettings == null)
                    m_lstDefinedSettings = new List<SettingDefinition>(getDefaultSettings());
                return m_lstDefinedSettings;
            }
        }

        IEnumerable<SettingDefinition> getDefaultSettings()
        {
            yield return new SettingDefinition("TimeFilter", "Time Filter", "Current value is not updated until the change is larger than this", "TIME_HOUR", DEFAULT_TIME_FILTER_SECONDS, false)
            {
                MinimumValue = MINIMUM_TIME_FILTER_SECONDS,
            };
            yield return new SettingDefinition("AssumeFalseMessageInterval", "Max. Interval", "If the gap between two received messages is longer than this, assume the value was FALSE during that time", "TIME_HOUR", DEFAULT_MAX_TIME_BETWEEN_GATEMESSAGES_SECONDS, false);
            // Also read by MeasureKey when Type is null or has no value.
            yield return new SettingDefinition("MeasureKey", "MeasureKey", "Measure Key", "MeasureKey", "TIME_HOUR", false);
            {
                MessageFieldReader reader = new MessageFieldReader();
                SettingDefinition setting = new SettingDefinition("InputName", "Variable", "Measure the time while this variable is TRUE", null, "Engine on", false);
                setting.PossibleValues = new Dictionary<string, object>();
                // Offers only fields in the default namespace with no Kind and a bool type. Each
                // option maps the field's locale key to its name.
                foreach (MessageField field in reader.GetMessageFieldByNamespace(MessageNamespace.GetDefaultNamespace().Name))
                {
                    if ((field.Kind == null) && (field.FieldType == typeof(bool)))
                    {
                        setting.PossibleValues[field.NameLocaleKey] = field.Name;
                    }
                }
                yield return setting;
            }
        }

        /// <summary>
        /// Linear search by name through DefinedSettings; returns null when no definition matches.
        /// </summary>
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
                // Created with the TimeFilter read on first access.
                if (m_filter == null)
                    m_filter = new IntervalFilter(this, this.TimeFilter);

                return m_filter;
            }
        }

        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);
            // A fresh install runs every upgrade step as if coming from version 0.0.0.0.
            this.ExecuteUpgrade(new Version("0.0.0.0"), new Version(typeInfo.Version));
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            this.ExecuteUpgrade(new Version(typeInfo.OldVersion), new Version(typeInfo.Version));
        }

        private void ExecuteUpgrade(Version oldVersion, Version newVersion)
        {
            // The unit row is inserted only when upgrading from a version below 3.1.0.4606, so
            // later upgrades do not add it again.
            if (oldVersion < new Version(3, 1, 0, 4606))
            {
                // Create unit (used for measure key)
                this.DaoBaseObject.ExecuteNonQuery("INSERT INTO unit (unit_name, symbol, measure) VALUES ('second', 's', 'Time')");
            }
        }

        /// <summary>
        /// Rebuilds the total from dblInitValue at time by replaying every track of the user in
        /// start order. ActiveSince carries from one track to the next, so the tracks must be
        /// replayed chronologically.
        /// </summary>
        public override void Initiate(double dblInitValue, DateTime time, LongTaskProgressDelegate progress)
        {
            LatestRecorderValue = 0;
            LatestValue = 0;
            // Replay starts in the inactive state, so no time before the first message is counted.
            this.ActiveSince = null;

            // Clear previous data
            AccumulatorInfoID=0;
            // Removes all period info for this accumulator; later history messages will then find
            // no row and mark nothing dirty.
            this.DaoBaseObject.ExecuteNonQuery("DELETE FROM accumulator_info WHERE accumulator_id = " + this.ID.ToString());

            Correct(dblInitValue, time);


            // Get all tracks
            FatFreakReader reader = new FatFreakReader();
            List<TrackInfoBag> lstTrackInfos = new List<TrackInfoBag>(reader.GetTrackInfoByUser(new int[] { this.UserID }, time, DateTime.MaxValue));

            // Sorted by track start time, because m_accumulateMessage assumes messages arrive in
            // time order.
            lstTrackInfos.Sort((left, right) => left.BoundingBox.MinTime.CompareTo(right.BoundingBox.MinTime));

            int completed = 0;
            foreach (TrackInfoBag trackInfo in lstTrackInfos) // For each track
            {
                GateMessageReader messageReader = new GateMessageReader();
                IEnumerable<GateMessage> messages = messageReader.GetGateMessageByTrackInfo(trackInfo.ID, time, DateTime.MaxValue, false);
                messages = GateMessageReader.EmulateMessageRecords(messages, new Dictionary<int, GateMessageRecord>());


                foreach (GateMessage message in messages)
                {
                    m_accumulateMessage(message);
                }

                // Reports after each track, with "Completed" on the last one; a null progress
                // throws as soon as the first track finishes.
                progress(lstTrackInfos.Count, ++completed, completed == lstTrackInfos.Count ? "Completed" : "tracks calculated", null);
            }
            // Saves the rebuilt state before refreshing the current value.
            this.Update();
            this.UpdateCurrentvalue();
        }

        public override void Update()
        {
            // A removed accumulator drops all its event subscriptions before the base update runs.
            if (this.IsMarkedForRemoval)
            {
                ObjectEventManager mgr = new ObjectEventManager();
                mgr.UnsubscribeAll(this);
                base.Update();
            }
            else
            {
                // IsNew is captured before base.Update, so the subscription depends on the state
                // before saving.
                bool bNewItem = this.IsNew;
                base.Update();
                if (bNewItem)
                {
                    ObjectEventManager mgr = new ObjectEventManager();
                    mgr.Subscribe(new UserTrackEventPublisher(UserID), this, UserTrackEventPublisher.TRACK_PROCESSED);
                }
            }
        }

        /// <summary>
        /// Loads this instance from iSubscriberID first, so the handler works on the stored
        /// accumulator.
        /// </summary>
        public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            try
            {
                if (iSubscriberID > 0)
                    this.LoadByID(iSubscriberID);                

                // Acts only on TRACK_PROCESSED with a TrackInfoBag argument while running as a
                // service; any other combination, including this event outside the service, is
                // logged as unknown.
                if (sender is UserTrackEventPublisher && strOperation == UserTrackEventPublisher.TRACK_PROCESSED && arg is TrackInfoBag && GateApplication.IsService)
                    this.OnTrackProcessed((TrackInfoBag)arg);
                else
                    m_nlog.Warn("Unknown event: " + strOperation);
            }
            catch (NotFoundException)
            {
                // The subscriber no longer exists, so all subscriptions for that ID and type are
                // removed.
                ObjectEventManager mgr = new ObjectEventManager();
                mgr.UnsubscribeAll(iSubscriberID, this.GetType());
            }
            catch (Exception e)
            {
                // Other failures are logged and swallowed, so the publisher is not interrupted.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error("Error IPublisher: {0} Operation: {1}", sender, strOperation);
            }
        }





    }
}
