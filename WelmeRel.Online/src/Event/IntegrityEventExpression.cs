/*
 * Checks how old a user's latest position or device activity is and reports true once that age
 * reaches MaxDelta seconds, optionally inverted, which makes it an offline check. For live
 * messages, the age is measured from the user's stored timestamps to the current UTC time. For
 * back data, it is the gap between consecutive message times, with the previous time kept in
 * CustomState. While the user is not yet offline, Evaluate records how many seconds remain, and
 * OnEndEvaluateExpressions turns that into a scheduled task so the rule is evaluated again when
 * the user would go offline. Creating or updating the rule also schedules weekly tasks at the
 * start times of a day-of-week precondition.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Event
{
    [Privitix.Reflection.Loadable(
        Description = "Expressions checking the age of the incoming position",
        Installable = true)]
    public class IntegrityEventExpression : EventExpression, IScheduledEventExpression
    {
        /// <summary>
        /// The next trigger time when the user woud be offline
        /// </summary>
        int m_iNextTrigger = 0;
        /// <summary>
        /// Timestamps for last position received for the users,
        /// indexed by user id
        /// </summary>
        Dictionary<int, Int64> m_diLastTimeStamps = new Dictionary<int, long>();
        
        /// <summary>
        /// NLog
        /// </summary>
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// used to find out when the scheduler was persisted the last time for this expression
        /// </summary>
        private DateTime m_dtSchedulerPersistedTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Default ctor
        /// </summary>
        public IntegrityEventExpression()
        {
            this.SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetIntegrityEventExpressionDAO());
        }

        /// <summary>
        /// The virtualpath to the user control needed to edit/show this subexpression
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/EventExpressions/IntegrityExpressionControl.ascx"; }
        }

        /// <summary>
        /// Installable
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
        }
        public override String Name
        {
            get { return "Offline expression"; }
        }

        public double MaxDelta
        {
            get { return DAO.MaxDelta; }
            set { DAO.MaxDelta = value; }
        }

        public bool Invert
        {
            get { return DAO.Invert; }
            set { DAO.Invert = value; }
        }

        public string Method
        {
            get { return DAO.Method; }
            set { DAO.Method = value; }
        }

        public override bool Evaluate(WelmeRel.Online.Message.GateMessage gmToProcess)
        {
            bool forLiveData = true;

            // Handling defaults to live data unless the evaluator's rule context says the message
            // is not live.
            if (this.Context != null && this.Context.Evaluator != null && this.Context.Evaluator.RuleContext != null) {
                forLiveData = this.Context.Evaluator.RuleContext.LiveMessage;
            }

            bool bResult = false;

            GateUser user = Context != null ? Context.User : null;
            // For a driver, the linked child user from the context is checked instead.
            if (user != null && user.IsDriver && Context.ChildUser != null)
                user = Context.ChildUser;

            if (user != null || gmToProcess.UserID > 0)
            {
                if (user == null)
                {
                    // load the user object in an extra select in case the user object is not available
                    // from the context
                    user = new WelmeRel.Online.GateUser();
                    user.LoadByID(gmToProcess.UserID);
                }

                TimeSpan delta = new TimeSpan();
                if (forLiveData)
                {
                    // Method "_VALID_POSITION" uses the time of the last valid position; any other
                    // value uses the last device activity.
                    long utcUserTracked = (Method == "_VALID_POSITION" ? user.UtcTimeStamp.Ticks : user.DeviceActivity.Ticks);

                    // the live data should be used for this check
                    long utcNow = this.GetUTCNow().Ticks;
                    // Example: last activity at 10:00:00 and now 10:04:00 gives a delta of 240 s.
                    delta = new TimeSpan(utcNow - utcUserTracked);
                }
                else
                {
                    // The back data should be used for this check
                    // get the device activity timestamp form the gate message
                    WelmeRel.Online.Message.GateMessage gm = gmToProcess;
                    // Ghost messages count as valid here even without a valid track point.
                    bool bValidTrackPoint = gm.TrackPoint.Valid || gm is WelmeRel.Online.Message.GhostGateMessage;
                    long utcLastSeen = 0;
                    // A stored value of 0 or below, as after a ghost reset, leaves delta at zero,
                    // so the first message after a reset never counts as late. CustomState must
                    // hold tick text here for Convert.ToInt64 to succeed.
                    if ((Method == "_DEVICE_ACTIVITY" || bValidTrackPoint) && this.CustomState != null && ((utcLastSeen = Convert.ToInt64(CustomState)) > 0))
                    {
                        delta = new TimeSpan((Int64)gm.TrackPoint.UTC.Ticks - utcLastSeen);
                    }
                    // store the last timestamp for this test
                    if (Method == "_DEVICE_ACTIVITY" || bValidTrackPoint)
                    {
                        // The current message time becomes the baseline for the next back-data
                        // message.
                        this.UpdateCustomState(gm.TrackPoint.UTC.Ticks.ToString());
                    }

                    // the the message is too old mark it as inactive so it do not show on the web site
                    if (delta > TimeSpan.FromSeconds(MaxDelta))
                    {
                        // Marks the late message itself through Falsify; for a ghost message the
                        // baseline is reset to "0".
                        gmToProcess.Falsify = true;
                        if (gmToProcess is WelmeRel.Online.Message.GhostGateMessage)
                        {
                            UpdateCustomState("0");
                        }
                    }
                }


                // The 0.01 s tolerance absorbs rounding: with MaxDelta 300, a delta of 299.995 s
                // already counts as reached.
                bResult = delta.TotalSeconds >= MaxDelta - 0.01;
                if (!bResult)
                {
                    // The remaining seconds are rounded up so the follow-up never fires early:
                    // MaxDelta 300 and delta 120.4 give ceil(179.6) = 180.
                    m_iNextTrigger = Convert.ToInt32(Math.Ceiling(MaxDelta - delta.TotalSeconds));
                }
                else
                {
                    m_iNextTrigger = 0;
                }

            }
            else
            {
                m_nlog.Error("Could not check if user is offline since gate message did not contain user id");
            }

            // Invert applies on every path, including the no-user path, where it turns the default
            // false into true.
            if (Invert)
            {
                bResult = !bResult;
            }

            return bResult;
        }

        #region IScheduledEventExpression Members

        public override void OnEndEvaluateExpressions(IEventExpressionEvaluationContext context,
            WelmeRel.Online.Message.GateMessage message, GateEventWriter eventOut)
        {
            // Messages flagged IsScheduled and non-live messages schedule nothing.
            if (message.IsScheduled) return;

            if (!context.Evaluator.RuleContext.LiveMessage)
                return;

            // Schedules only when an offline event could still start (a non-inverted start
            // expression with no event or a finished one) or when an open event is waiting for its
            // end expression.
            if ((!this.IsEndExpression && !this.Invert
                    && (eventOut == null || eventOut.IsStage(EventStage.Finished))) ||
                (this.IsEndExpression && eventOut != null && !eventOut.IsStage(EventStage.Finished)))
            {
                Privitix.Scheduling.IScheduleTrigger trig = Trigger;
                if (trig != null)
                {
                    // The task ID combines the expression ID and the user ID, giving one follow-up
                    // task per expression and user.
                    String sTaskId = this.ID + "_" + context.User.ID.ToString();
                    Dictionary<string, Privitix.Scheduling.ITaskParameter> dTaskParam = new Dictionary<string, Privitix.Scheduling.ITaskParameter>();
                    dTaskParam.Add("ApplicationID", new Privitix.Scheduling.Parameters.GenericParameter(context.Evaluator.ApplicationID));
                    dTaskParam.Add("EventExpressionEvaluatorID", new Privitix.Scheduling.Parameters.GenericParameter(context.Evaluator.ID));
                    dTaskParam.Add("UserID", new Privitix.Scheduling.Parameters.GenericParameter(context.User.ID));
                    Privitix.Scheduling.TaskDescription tdIntegrityRule =
                        new Privitix.Scheduling.TaskDescription(sTaskId, "EventRule_" + context.Evaluator.ID.ToString(), typeof(ScheduledEventExpressionEvaluatorTask), dTaskParam);

                    // If the default scheduler does not implement ISchedulerExtended2, nothing is
                    // scheduled.
                    Privitix.Scheduling.ISchedulerExtended2 schedulerExtended = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager().GetDefaultScheduler() as Privitix.Scheduling.ISchedulerExtended2;
                    if (schedulerExtended != null)
                        schedulerExtended.Schedule(tdIntegrityRule, trig, false, true);
                }
            }
        }
        /// <summary>
        /// Schedules evaluator tasks at day of week period start times
        /// </summary>
        /// <param name="evaluator">evaluator to process</param>
        private void m_ScheduleTasksAtDayOfWeekPeriodStartTimes(EventExpressionEvaluator evaluator) {
            // Takes the evaluator's first day-of-week period precondition; if there is none, or it
            // is always active, no weekly tasks are created.
            DayOfWeekPeriodEvaluatorPreCondition startTimesProvider =
                Privitix.Collections.Enumerable.FindIf<EvaluatorPreCondition>(evaluator.PreConditions, delegate(EvaluatorPreCondition cond) {
                    return cond is DayOfWeekPeriodEvaluatorPreCondition;
                }) as DayOfWeekPeriodEvaluatorPreCondition;

            if (startTimesProvider == null || startTimesProvider.IsAlwaysActive()) {
                return;
            }

            // Start times are computed from MaxDelta and the application; a task runs at each one,
            // in the current session's time zone.
            List<DateTime> startTimeList =
                startTimesProvider.GetStartTimeList(this.MaxDelta, evaluator.ApplicationID);

            if (startTimeList.Count > 0) {
                // The scheduler comes from a new SchedulerManager and is disposed once scheduling
                // is done.
                using (Privitix.Scheduling.IScheduler scheduler = new Privitix.Scheduling.SchedulerManager().GetDefaultScheduler()) {
                    Dictionary<string, Privitix.Scheduling.ITaskParameter> taskParam = new Dictionary<string, Privitix.Scheduling.ITaskParameter>();
                    taskParam.Add("ApplicationID", new Privitix.Scheduling.Parameters.GenericParameter(evaluator.ApplicationID));
                    taskParam.Add("EventExpressionEvaluatorID", new Privitix.Scheduling.Parameters.GenericParameter(evaluator.ID));


                    // This task ID is the evaluator ID alone, so these weekly tasks are per rule
                    // rather than per user, unlike the follow-up tasks.
                    String taskId = evaluator.ID.ToString();
                    Privitix.Scheduling.TaskDescription taskDescr =
                        new Privitix.Scheduling.TaskDescription(taskId, "EventRule_" + evaluator.ID, typeof(ScheduledEventExpressionEvaluatorTask), taskParam);

                    scheduler.Schedule(taskDescr,
                        new Privitix.Scheduling.Triggers.WeeklySchemaTrigger(startTimeList, Privitix.Directory.Session.CurrentSession.Locale.TimeZone));
                }
            }
        }

        public override void OnNew(EventExpressionEvaluator evaluator) {
            m_ScheduleTasksAtDayOfWeekPeriodStartTimes(evaluator);
        }

        public override void OnUpdated(EventExpressionEvaluator evaluator) {
            m_ScheduleTasksAtDayOfWeekPeriodStartTimes(evaluator);
        }
        #endregion
    
        public override List<Privitix.Text.TemplateVariable> SupportedVariables
        {
            get
            {
                // The expression offers no template variables: each call returns a new empty list,
                // and Resolve matches this by returning null.
                return new List<Privitix.Text.TemplateVariable>();
            }
        }

        public override Privitix.Text.TemplateVariable Resolve(Privitix.Text.TemplateParser p, string strVariable)
        {
            return null;
        }

        public Privitix.Scheduling.IScheduleTrigger Trigger
        {
            get
            {
                if (m_iNextTrigger == 0)
                {
                    return null;
                }
                // MaxDelta passes through Convert.ToInt32, which rounds to the nearest integer (to
                // even on .5), so 300.6 becomes 301. Context.User must be set when this is read.
                return new DeviceTimeTrigger(GetUTCNow().AddSeconds(m_iNextTrigger), // Time to be elapesd before the trigger is run
                    Convert.ToInt32(MaxDelta),
                    Context.User.ID,
                    this.Method);
            }
        }

        /// <summary>
        /// The previously typecasted DAO object
        /// </summary>
        public DAO.IntegrityEventExpressionDAOSQL DAO
        {
            get { return (DAO.IntegrityEventExpressionDAOSQL)DaoBaseObject; }
        }

        public override void Update()
        {
            if (this.IsRemoved)
            {
            }
            base.Update();
        }

        public override int GetHashCode()
        {
            // Equal MaxDelta, Method and Invert give equal hashes. Flipping only Invert changes
            // the hash, because true and false hash differently.
            return MaxDelta.GetHashCode() ^ Method.GetHashCode() ^ Invert.GetHashCode();
        }

        /// <summary>
        /// Perform the data export for this expression
        /// </summary>
        /// <param name="writer">a stream set to the node of this expression</param>
        /// <param name="context">export context</param>
        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            // These keys match the ones read back by ImportObjectDataXML.
            writer.WriteValue("MaxDelta", MaxDelta);
            writer.WriteValue("Invert", Invert);
            writer.WriteValue("Method", Method);
        }

        /// <summary>
        /// Perform the data import ofr this expression
        /// </summary>
        /// <param name="node">the node of this expression</param>
        /// <param name="context">import context</param>
        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);

            this.MaxDelta = node.ReadValue<double>("MaxDelta");
            this.Invert = node.ReadValue<bool>("Invert");
            this.Method = node.ReadValue<string>("Method");
        }
    
        /// <summary>
        /// Gets current utc time
        /// </summary>
        /// <returns>current utc time</returns>
        protected virtual DateTime GetUTCNow() {
            // Evaluate and Trigger read the clock only through this virtual method, so a subclass
            // can supply a different current time.
            return DateTime.UtcNow;
        }
    }
}
