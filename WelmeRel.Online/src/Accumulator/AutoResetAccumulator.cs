namespace WelmeRel.Online.Accumulator
{
    using System;
    using System.Collections.Generic;

    using Privitix.Message;
    using Privitix.Reflection;

    using WelmeRel.Online.Message;
    using WelmeRel.Online.Net;

    /// <summary>
    /// Accumulates boolean record active time with resets
    /// </summary>
    [Loadable(Installable = true, Description = "Accumulates boolean record active time with resets")]
    public class AutoResetAccumulator : ActiveTimeAccumulator
    {
        private DateTime m_dtLatestOperation = DateTime.MinValue;

        // default values for the settings of this accumulator
        private static readonly double DEFAULT_RESET_DELAY_SECONDS = 0;

        private static readonly double DEFAULT_RESET_TASK_INTERVAL = 0;
        private static readonly double DEFAULT_GAP_RESET_INTERVAL = 0;

        private List<SettingDefinition> m_lstDefinedSettings = null;

        #region Properties

        public override string ClassNameLocaleKey
        {
            get { return "active time with reset"; }
        }

        public override bool UserEditable
        {
            get { return false; }
        }

        public string ResetInput
        {
            get
            {
                object objValue = Type.Settings["ResetInput"];
                if (objValue == null)
                {
                    objValue = m_GetDefaultSettingValue("ResetInput");
                }

                return (string)objValue;
            }
        }

        public double ResetDelay
        {
            get
            {
                object objValue = Type.Settings["ResetDelay"];
                if (objValue == null)
                {
                    objValue = m_GetDefaultSettingValue("ResetDelay");
                }

                return (double)objValue;
            }
        }

        public override IEnumerable<SettingDefinition> DefinedSettings
        {
            get
            {
                if (m_lstDefinedSettings == null)
                {
                    // Built once and cached, so the settings of the parent class are listed once
                    // at the start.
                    m_lstDefinedSettings = new List<SettingDefinition>(getDefaultSettings());
                }

                return m_lstDefinedSettings;
            }
        }

        private IEnumerable<SettingDefinition> getDefaultSettings()
        {
            // get all the default settings of the parent class
            foreach (SettingDefinition sd in base.DefinedSettings)
            {
                yield return sd;
            }

            // get the default settings of this class
            // default setting: reset input
            {
                string strDefault = "--Disabled--";
                SettingDefinition sd = new SettingDefinition("ResetInput", "Reset Input", "The accumulator will be reset when this input is TRUE", null, strDefault, false);

                MessageFieldReader mfr = new MessageFieldReader();
                sd.PossibleValues = new Dictionary<string, object>();
                // The disabled entry maps to itself, so the reset input keeps a name that matches
                // no record and reads as low.
                sd.PossibleValues[strDefault] = strDefault; // the english string should be displayed when disabled

                foreach (MessageField mf in mfr.GetMessageFieldByNamespace(MessageNamespace.GetDefaultNamespace().Name))
                {
                    // only boolean message fields may be selected
                    // only standard message fields may be selected
                    if (mf.Kind == null && mf.FieldType == typeof(Boolean))
                    {
                        sd.PossibleValues[mf.NameLocaleKey] = mf.Name;
                    }
                }

                yield return sd;
            }


            // default setting: ResetDelay
            {
                SettingDefinition sd = new SettingDefinition("ResetDelay", "Reset Delay", "The Reset Input signal needs to be true for this period of time before the accumulator is reset", "TIME_HOUR", AutoResetAccumulator.DEFAULT_RESET_DELAY_SECONDS, false);

                yield return sd;
            }

            // default setting: GapResetInterval
            {
                SettingDefinition sd = new SettingDefinition("GapResetInterval", "Gap Reset", "Reset accumulator if the gap between two received messages is longer than this", "TIME_HOUR", AutoResetAccumulator.DEFAULT_GAP_RESET_INTERVAL, false);

                yield return sd;
            }

            // default setting: ResetTaskInterval
            {
                SettingDefinition sd = new SettingDefinition("ResetTaskInterval", "Reset interval", "fixme;", "TIME_HOUR", AutoResetAccumulator.DEFAULT_RESET_TASK_INTERVAL, false);

                yield return sd;
            }

            // default setting: ResetTaskStartingFrom
            {
                SettingDefinition sd = new SettingDefinition("ResetTaskStartingFrom", "Starting on", "The accumulator will reset daily at midnight", null, DateTime.MinValue, false);

                yield return sd;
            }
        }

        protected DateTime? ResetActiveSince
        {
            get { return (DateTime?)State["ResetActiveSince"]; }
            set { State["ResetActiveSince"] = value; }
        }

        protected bool ResetSinceLastRise
        {
            get
            {
                object objValue = State["ResetSinceLastRise"];

                return objValue != null ? (bool)objValue : false;
            }

            set { State["ResetSinceLastRise"] = value; }
        }
        private AccumulatorHistoryTime _accumulatorHistoryTime = null;

        private AccumulatorHistoryTime AccumulatorHistoryTime
        {
            // Loaded lazily for this accumulator ID and then reused.
            get { return _accumulatorHistoryTime ?? (_accumulatorHistoryTime = AccumulatorHistoryTime.GetAccHistory(this.ID)); }
        }

        protected double GapResetInterval
        {
            get
            {
                object objValue = Type.Settings["GapResetInterval"];
                if (objValue == null)
                {
                    objValue = m_GetDefaultSettingValue("GapResetInterval");
                }

                return (double)objValue;
            }
        }

        #endregion

        protected override void OnGateMessageProcessedNonHistorical(NmeaConnection nmeaConn, GateMessageWriter message)
        {
            DateTime messageTime = message.TrackPoint.UTC;
            // update the latest operation
            m_dtLatestOperation = messageTime;

            // The reset input and the message gap are both checked on every message; either one
            // starts the reset timer.
            bool bResetActive = m_getResetSignal(message);
            bool bGapReset = m_gapReset(message);
            if (bResetActive || bGapReset)
            {
                // capture tick time of when reset was first triggered
                if (!ResetActiveSince.HasValue)
                {
                    // Records the first message of the current reset pulse; it stays set until a
                    // message arrives with both the input low and no gap, so the delay counts from
                    // the start of the pulse.
                    ResetActiveSince = message.TrackPoint.UTC;
                }

                // has reset input been active long enough to perform reset?
                if (m_shouldReset(bResetActive, bGapReset, ResetSinceLastRise, ResetActiveSince, messageTime))
                {
                    // Resetting sets ResetSinceLastRise, so the accumulator resets only once per
                    // pulse and stays at zero until the reset input drops.
                    Correct(0, messageTime, CorrectionKind.VariableTriggeredReset);
                }
            }
            else
            {
                // No reset pulse, either low or has not ticked long enough for the reset.
                ResetActiveSince = null;
                // Clearing the flag here is what allows the next pulse to reset again.
                ResetSinceLastRise = false;
            }

            // Do not update the time active statistics if reset has been triggered since last rise
            if (!ResetSinceLastRise)
            {
                // While a reset pulse is still high after resetting, active time is not added, so
                // the total stays at zero for the whole pulse.
                base.OnGateMessageProcessedNonHistorical(nmeaConn, message);
            }
        }

        protected override bool IsHistory(WelmeRel.Online.Message.GateMessageWriter message)
        {
            DateTime dtAccHistory = this.AccumulatorHistoryTime.GetTime();
            // Messages at or before the stored history time are treated as history and are ignored
            // by this accumulator.
            return message.TrackPoint.UTC <= dtAccHistory;
        }

        protected override void OnGateMessageProcessedHistorical(WelmeRel.Online.Net.NmeaConnection nmeaConn, WelmeRel.Online.Message.GateMessageWriter message)
        {
            // do nothing because this accumulator will reset if history is sent
            // with record that will reset the accumulator
        }

        /// <summary>
        /// Check to see if reset input is high
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool m_getResetSignal(GateMessageWriter message)
        {
            bool bHighReset = false;
            GateMessageRecord record = message.GetRecord(ResetInput);
            if (record != null && record.RecordData != null && record.RecordData.Data != null)
            {
                // A missing record or missing data counts as a low reset input.
                bHighReset = Convert.ToBoolean(record.RecordData.Data);
            }

            return bHighReset;
        }

        /// <summary>
        /// Check to see if a gap in messages should cause a reset
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool m_gapReset(GateMessageWriter message)
        {
            bool bGapReset = false;
            // Zero, the default, turns off gap resets.
            if (GapResetInterval > 0)
            {
                DateTime dtLastArrival = AccumulatorHistoryTime.GetTime();
                // The gap is measured against the stored history time, which is the time of the
                // last message or correction. For example, with an interval of 3600 and a last
                // time of 10:00, a message at 11:00 or later triggers a reset.
                bGapReset = ((message.TrackPoint.UTC - dtLastArrival).TotalSeconds >= GapResetInterval);
            }

            return bGapReset;
        }

        /// <summary>
        /// Decide if accumulator should reset
        /// </summary>
        /// <param name="bResetActive"></param>
        /// <param name="bGapReset"></param>
        /// <param name="bResetSinceLastRise"></param>
        /// <param name="dtResetActiveSince"></param>
        /// <param name="dtMessage"></param>
        /// <returns></returns>
        private bool m_shouldReset(bool bResetActive, bool bGapReset, bool bResetSinceLastRise, DateTime? dtResetActiveSince, DateTime dtMessage)
        {
            if(!bGapReset && !bResetActive)
            {
                return false;
            }
            else if(bResetSinceLastRise)
            {
                // The accumulator resets only once for each rise of the reset input.
                return false;
            }
            else if(!bGapReset && dtResetActiveSince != null && ((dtMessage - dtResetActiveSince.Value).TotalSeconds < ResetDelay))
            {
                return false;
            }

            return true;
        }

        public override void Install(LoadableType typeInfo)
        {
            // override the install method since there is not a need to
            // add any default setting when installing this object
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            // override the upgrade method since there is not a need to
            // change any settings when upgrading this object
        }

        public override void Correct(double dblNewValue, DateTime time, CorrectionKind kind)
        {
            // update the latest operation
            m_dtLatestOperation = time;
            base.Correct(dblNewValue, time, kind);

            // in case this was a scheduled reset we must adjust the time so it 
            // is not impacted by any possible clock drifting in NMEA units.
            if (kind == CorrectionKind.ScheduledReset)
            {
                // The active period is moved forward to the time of the scheduled reset, so time
                // before the reset is not counted again; an earlier start time is never kept.
                if (ActiveSince.HasValue && ActiveSince < time)
                {
                    ActiveSince = time;
                }
            }

            // as a inconvenient implementation details the accumulator is
            // updated if corrections are made with base the 
            // way events are handled cause the scheduled reset to trigger twice.
            // Consequently the accumulator past history is written twice
            // to cope with this we remove it before processing the reset
            // signal
            else if (kind == CorrectionKind.VariableTriggeredReset)
            {
                // Clearing ActiveSince ends the current active period, and the flag blocks further
                // accumulation until the reset input falls.
                ResetSinceLastRise = true;
                ActiveSince = null;
            }

            // Update also writes m_dtLatestOperation to the history time, which the gap and
            // history checks read.
            Update();
        }

        public override void Update()
        {
            base.Update();

            // update the accumulator history time
            if (m_dtLatestOperation > DateTime.MinValue)
            {
                AccumulatorHistoryTime.UpdateTime(m_dtLatestOperation);
            }
        }
    }
}
