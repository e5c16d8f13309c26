/*
 * A rule post-condition that passes or fails an event depending on how long it has lasted; its
 * settings are kept in its DAO object. Evaluate compares the span of the event's bounding box with
 * EventDuration in ticks, using RelationalOperator. For live messages with AutoTrigger set, it
 * also keeps one scheduler task per condition and user. That task re-runs the rule after the
 * duration, so an event can pass even when no new message arrives. Export and import write and
 * read the three settings for templates.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;
using NLog;
using WelmeRel.Online.Message;
using Privitix.Templating;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using Privitix.Scheduling.Triggers;
using System.Globalization;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Evaluator post condition for event duration
    /// </summary>
    [Loadable(Installable = true, Description = "PostCondition evaluating whether events have lasted a duration of time.")]
    public class EventDurationEvaluatorPostCondition : EvaluatorPostCondition
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor
        /// </summary>
        public EventDurationEvaluatorPostCondition()
        {
            // The DAO has to be attached here, because every property reads and writes through the
            // typed cast of it.
            this.SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEventDurationEvaluatorConditionDAO());
        }

        #region Properties From Script Evaluation

        /// <summary>
        /// The Relational operator to the evaluation post condition.
        /// </summary>
        public RelationalOperator RelationalOperator
        {
            get
            {
                return this.EventDurationEvaluatorConditionDAO.RelationalOperator;
            }
            set
            {
                this.EventDurationEvaluatorConditionDAO.RelationalOperator = value;
            }
        }

        /// <summary>
        /// The event duration in ticks
        /// </summary>
        public long EventDuration
        {
            get
            {
                return this.EventDurationEvaluatorConditionDAO.EventDuration;
            }
            set
            {
                this.EventDurationEvaluatorConditionDAO.EventDuration = value;
            }
        }

        /// <summary>
        /// Turns on the scheduler path in Evaluate, which only applies to live messages.
        /// </summary>
        public bool AutoTrigger
        {
            get
            {
                return this.EventDurationEvaluatorConditionDAO.AutoTrigger;
            }
            set
            {
                this.EventDurationEvaluatorConditionDAO.AutoTrigger = value;
            }
        }

        
        #endregion

        /// <summary>
        /// Ge the evaluator condition DAO
        /// </summary>
        protected override EvaluatorConditionDAOSQL DAOBase
        {
            get
            {
                // The cast fails with InvalidCastException if some other DAO type was attached.
                return (EventDurationEvaluatorConditionDAOSQL)this.DaoBaseObject;
            }
        }

        /// <summary>
        /// Gets the event script evaluator condition DAO with specific type.
        /// </summary>
        public EventDurationEvaluatorConditionDAOSQL EventDurationEvaluatorConditionDAO
        {
            get
            {
                return (EventDurationEvaluatorConditionDAOSQL)this.DAOBase;
            }
        }

        #region ILoadableASCX Members

        /// <summary>
        /// Gets the panel control.
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/EvaluatorConditions/EventDurationEvaluatorPostConditionControl.ascx"; }
        }


        #endregion

        /// <summary>
        /// Is this event the same as other event.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRetVal = false;
            EventDurationEvaluatorPostCondition evt = obj as EventDurationEvaluatorPostCondition;
            if (evt != null)
            {
               // Equality is decided only by the hash, which covers EventDuration and AutoTrigger
               // but not RelationalOperator.
               bRetVal = this.GetHashCode() == evt.GetHashCode();
            }

            return bRetVal;
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes; the bool hash is 1 for true and 0 for false.
            return this.EventDuration.GetHashCode() ^ this.AutoTrigger.GetHashCode();
        }



        /// <summary>
        /// Evaluate.
        /// </summary>
        public override bool Evaluate(GateEventWriter evt, ApplicationRuleContext ruleContext)
        {
            bool bEval = false;
            // Otherwise it falls back to the plain bounding-box comparison.
            if (ruleContext.LiveMessage && this.AutoTrigger)
            {
                var scheduler = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager().GetDefaultScheduler() as ISchedulerExtended;

                // When the default scheduler does not implement ISchedulerExtended, nothing is
                // checked and the result stays false.
                if (scheduler != null)
                {
                    // One name per condition ID and user, for example
                    // "EventDurationAutoTrigger_7_42", so at most one task is pending for each
                    // pair.
                    string strTaskName = String.Format("EventDurationAutoTrigger_{0}_{1}", this.ID, evt.UserId);

                    // A new event, or one matching the Finished|Filtered stage check, cancels any
                    // pending task before the checks below.
                    if (evt.IsStage(EventStage.New) || evt.IsStage(EventStage.Finished | EventStage.Filtered))
                    {
                        var tskForRemove = scheduler.GetTask(strTaskName);

                        if (tskForRemove != null)
                            scheduler.RemoveTask(tskForRemove);
                    }

                    if (evt.ScheduleTime != DateTime.MinValue)
                    {
                        DateTime dt = evt.ScheduleTime;
                        // This ignores RelationalOperator: with EventDuration at 600,000,000 ticks
                        // (60 s) and ScheduleTime 61 s ago, the elapsed 610,000,000 ticks pass.
                        bEval = (DateTime.UtcNow - dt).Ticks >= this.EventDuration;
                    }

                    // A finished event always passes, as does one whose bounding box already meets
                    // the operator.
                    bEval = bEval || m_Evaluate(evt) || evt.IsStage(EventStage.Finished);

                    // A task is scheduled only for a new event that has not passed yet and has no
                    // task pending.
                    if (!bEval && evt.IsStage(EventStage.New) && scheduler.GetTask(strTaskName) == null)
                    {
                        DateTime sched = DateTime.UtcNow;

                        var param = new Dictionary<string, ITaskParameter>();
                        param.Add("ApplicationID", new GenericParameter(evt.ApplicationID));
                        param.Add("UserID", new GenericParameter(evt.UserId));
                        param.Add("EventExpressionEvaluatorID", new GenericParameter(evt.EventExpressionEvaluatorID));
                        // The invariant culture keeps the time string readable whatever culture
                        // the server uses.
                        param.Add("ScheduleTime", new GenericParameter(sched.ToString(CultureInfo.InvariantCulture)));

                        var job = new TaskDescription
                            (
                                strTaskName,
                                "EventRule_" + evt.EventExpressionEvaluatorID,
                                typeof(ScheduledEventExpressionEvaluatorTask),
                                param
                            );

                        // 100 ms is added past the duration; for example, 300,000,000 ticks (30 s)
                        // gives 30,100 ms.
                        int iMilliSeconds = (int)(new TimeSpan(EventDuration).TotalMilliseconds + 100);
                        var schedule = new IntervalTrigger(iMilliSeconds, sched, 0, false);

                        scheduler.Schedule(job, schedule, false);
                    }
                }
            }
            else
            {
                // Used for history messages, and for live messages when AutoTrigger is off.
                bEval = m_Evaluate(evt);
            }

            return bEval;
        }

        private bool m_Evaluate(GateEventWriter evt)
        {
            // A null event passes.
            bool bEval = true;

            if (evt != null)
            {
                GateEventWriter evtWriter = evt as GateEventWriter;
                TimeSpan timeDiff = evtWriter.BoundingBox.MaxTime - evtWriter.BoundingBox.MinTime;
                // With a span of 90 s, EventDuration 60 s and GREATER, this gives true; an
                // operator outside these five leaves the result true.
                if (this.RelationalOperator.Equals(RelationalOperator.GREATER_OR_EQUAL))
                    bEval = timeDiff.Ticks >= this.EventDuration;
                else if (this.RelationalOperator.Equals(RelationalOperator.GREATER))
                    bEval = timeDiff.Ticks > this.EventDuration;
                else if (this.RelationalOperator.Equals(RelationalOperator.EQUAL))
                    bEval = timeDiff.Ticks == this.EventDuration;
                else if (this.RelationalOperator.Equals(RelationalOperator.LESS))
                    bEval = timeDiff.Ticks < this.EventDuration;
                else if (this.RelationalOperator.Equals(RelationalOperator.LESS_OR_EQUAL))
                    bEval = timeDiff.Ticks <= this.EventDuration;
            }

            return bEval;
        }

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            // The values are written under the same names that ImportObjectDataXML reads.
            writer.WriteValue("RelationalOperator", this.RelationalOperator);
            writer.WriteValue("EventDuration", this.EventDuration);
            writer.WriteValue("AutoTrigger", this.AutoTrigger);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);

            this.RelationalOperator = node.ReadValue<RelationalOperator>("RelationalOperator");
            this.EventDuration = node.ReadValue<long>("EventDuration");
            // A template without this value imports with AutoTrigger off.
            this.AutoTrigger = node.ReadValue<bool>("AutoTrigger",false);
        }
    }
}
