/*
 * Gates event-rule messages on weekly day-of-week periods read from the DAO, evaluated in the
 * application's time zone, and turns those periods into UTC instants for scheduling. Evaluate lets
 * a message through when any period contains its UTC time, and passes scheduled messages
 * unchecked. GetStartTimeList and GetStopTimeList both take the local midnight of the next Sunday
 * (today, if it is Sunday) from GetUTCNow, add each flagged day's time of day plus a whole-second
 * offset, and return UTC values. OnNew and OnUpdated use the stop times to register a named task
 * with the default scheduler, or remove that task when finishing on precondition is off. Import
 * clears and refills the DAO's period list, export writes it as ticks and enum values, and Equals
 * and GetHashCode compare the periods without regard to order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using Privitix.Time;
using WelmeRel.Online.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Message;
using Privitix.Localization;
using Privitix.Scheduling;
using Privitix.Scheduling.Triggers;
using Privitix.Scheduling.Parameters;
using Privitix.Templating;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// PreCondition evaluating that the message time is within a time period.
    /// </summary>
    [Loadable(Installable=true, Description="PreCondition evaluating that the message time is within a time period")]
    public class DayOfWeekPeriodEvaluatorPreCondition : EvaluatorPreCondition
    {
        /// <summary>
        /// One static logger serves every instance. It records informational pass-throughs, errors
        /// for a missing time zone or a day overflow, and warnings for candidate start times that a
        /// period rejects.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DayOfWeekPeriodEvaluatorPreCondition()
            : base()
        {
            // Periods, DAOBase and DayOfWeekEvaluatorConditionDAO all read through the object set
            // here. The casts in those properties succeed only while DaoBaseObject is a
            // DayOfWeekPeriodEvaluatorConditionDAOSQL.
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetDayOfWeekPeriodEvaluatorConditionDAO());
        }
        
        /// <summary>
        /// Evaluates if the message is ok to process.
        /// </summary>
        /// <param name="gateMessageCurrent">The message to evaluate.</param>
        /// <param name="messageHandle"></param>
        /// <returns>true if the message is ok to process. Otherwise false.</returns>
        public override bool Evaluate(ApplicationRuleContext ruleContext, GateMessage gateMessageCurrent, GateMessageHandle messageHandle)
        {
            // Stays false, and blocks the message, when the zone is missing or no period matches.
            // This includes an empty Periods list.
            bool bContains = false;
            // The locale comes from the rule context. The Contains overload and the list methods
            // instead build one from an application ID.
            Locale locale = ruleContext.Locale;
            // Each period's Contains takes the zone as an argument, so without it no period can be
            // tested and the message is refused.
            if (locale != null && locale.TimeZone != null)
            {                
                if (!gateMessageCurrent.IsScheduled)
                {
                    // Periods are tried in list order. With three periods where only the second
                    // contains the time, the first call gives false, the second gives true, and
                    // the break means the third is never tested.
                    foreach (DayOfWeekPeriod dowp in Periods)
                    {                        
                        // The message's TrackPoint.UTC instant is the time tested, together with
                        // the locale's zone.
                        bContains = dowp.Contains(gateMessageCurrent.TrackPoint.UTC, locale.TimeZone);
                        if (bContains)
                            break;
                    }
                }
                else
                {
                    // If a gate message is marked as IsScheduled, it means that the TimePoint is set to the actual time the message should be evaluated in.
                    // Therefore pass the message through.
                    m_nlog.Info("Scheduled gate message passed through by {0}", this.GetType());
                    // This branch skips the period test entirely, so a scheduled message passes
                    // even when Periods is empty.
                    bContains = true;
                }
            }
            else
            {
                // Only logged; bContains is still false, so every message is refused until the
                // locale has a zone.
                m_nlog.Error("TimeZone not found: pre condition evaluation will not work correctly.");
            }
            // Returns true when a period matched or the message is scheduled, and false otherwise.
            return bContains;
        }

        /// <summary>
        /// Gets the periods used in this preconditions evaluation.
        /// </summary>
        public IList<DayOfWeekPeriod> Periods
        {
            get
            {
                // Each access reads the DAO's DayOfWeekPeriods property. ImportObjectDataXML calls
                // Clear and Add on the list returned here.
                return DayOfWeekEvaluatorConditionDAO.DayOfWeekPeriods;
            }
        }

        /// <summary>
        /// The loaded data access object.
        /// </summary>
        protected override EvaluatorConditionDAOSQL DAOBase
        {
            get
            {
                // Typed as the base EvaluatorConditionDAOSQL for the override, but it throws
                // InvalidCastException if DaoBaseObject holds another DAO type.
                return (DayOfWeekPeriodEvaluatorConditionDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// The loaded data access object.
        /// </summary>
        public DayOfWeekPeriodEvaluatorConditionDAOSQL DayOfWeekEvaluatorConditionDAO
        {
            get
            {
                // Narrows DAOBase back to the concrete DAO so that Periods can reach
                // DayOfWeekPeriods.
                return (DayOfWeekPeriodEvaluatorConditionDAOSQL)DAOBase;
            }
        }

        /// <summary>
        /// The virtual path to the asp.net control.
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get
            {
                // The leading tilde is the ASP.NET application-root marker, so the control path
                // resolves from the web application root.
                return "~/WebControls/EvaluatorConditions/DayOfWeekPeriodEvaluatorPreConditionControl.ascx";
            }
        }

        /// <summary>
        /// Compares this instance to another.
        /// </summary>
        /// <param name="obj">The object to evaluate against.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Stays false for null, for an object of another type, or when the period sets differ.
            bool retval = false;
            // The as cast yields null for null or for a non-matching type, and the null check
            // below turns that into false rather than an exception.
            DayOfWeekPeriodEvaluatorPreCondition tmp = obj as DayOfWeekPeriodEvaluatorPreCondition;
            if (tmp != null)
            {
                // The count check settles most mismatches before the loop. For example, {A,B}
                // against {A,B,C} gives 2 versus 3, so the method returns false without any
                // Contains call.
                if (Periods.Count == tmp.Periods.Count)
                {
                    // Current implementation does not reorder the periods after edits
                    bool contains = true;
                    // Only membership of this list's periods in tmp's list is checked, and order
                    // is ignored. For example, {A,B} equals {B,A}.
                    foreach (DayOfWeekPeriod period in this.Periods)
                    {
                        // Once contains turns false, the && skips further Contains calls. The test
                        // relies on DayOfWeekPeriod equality as used by the list's Contains.
                        contains = contains && tmp.Periods.Contains(period);
                    }

                    // Reached with true only when the counts match and every period of this
                    // instance was found in tmp.
                    if (contains)
                    {
                        // If all periods this one are inluded in the tmp is the same
                        retval = true;
                    }
                }
            }
            // Only the period lists are compared; no base-class state takes part in the result.
            return retval;
        }

        /// <summary>
        /// XOR of the period hash codes, so that, as in Equals, the order of the periods does not matter.
        /// </summary>
        public override int GetHashCode()
        {
            // An empty period list hashes to 0.
            int iHashCode = 0;
            foreach (DayOfWeekPeriod period in this.Periods)
            {
                // XOR gives the same value for any order. For example, {A,B} and {B,A} both give
                // A^B, matching the order-free test in Equals.
                iHashCode ^= period.GetHashCode();
            }
            return iHashCode;
        }

        /// <summary>
        /// Determines if this unit will always trigger.
        /// </summary>
        /// <returns>true if the precondtion will always trigger; otherwise false.</returns>
        public bool IsAlwaysActive()
        {
            // Needs exactly one period, and it must equal DayOfWeekPeriod.Always. Two periods give
            // false even if one of them is Always. The scheduling method uses this result to skip
            // stop-time tasks.
            return (Periods.Count == 1 && Periods[0].Equals(DayOfWeekPeriod.Always));
        }

        /// <summary>
        /// Determines if this condition contains a message based on the time point provided.
        /// </summary>
        /// <param name="iApplicationID">The application id to use in the evaluation.</param>
        /// <param name="dtTimePoint">The time point in UTC to use in the evaluation.</param>
        /// <returns>true if the condition contains the message; otherwise false.</returns>
        public bool Contains(int iApplicationID, DateTime dtTimePoint)
        {
            // Stays false for a missing locale or zone and for an empty period list. Unlike
            // Evaluate, nothing is logged here.
            bool retval = false;
            // A new locale is built on each call from the application ID and the server's
            // languages path, instead of coming from a rule context.
            Locale locale = LocaleFactory.CreateLocale(iApplicationID, Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
            if (locale != null && locale.TimeZone != null)
            {
                foreach (DayOfWeekPeriod period in Periods)
                {
                    // dtTimePoint is passed as given, so the caller must supply UTC. The first
                    // period that contains it ends the loop with true.
                    if (period.Contains(dtTimePoint, locale.TimeZone))
                    {
                        retval = true;
                        break;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Gets a list of DayOfWeekPeriod periods start times
        /// </summary>
        /// <param name="dSecondsOffset">the interval in seconds to offset the period start times (for addtional evalutation)</param>
        /// <param name="iApplicationID"></param>
        public List<DateTime> GetStartTimeList( double dSecondsOffset, int iApplicationID)
        {
            // Collects UTC instants. It can come back empty when the zone is missing, when there
            // are no periods, when only full-day Outside periods exist, when every day overflows,
            // or when every candidate is rejected.
            List<DateTime> lstStartTimes = new List<DateTime>();
            Locale locale = LocaleFactory.CreateLocale(iApplicationID, Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
            if (locale != null && locale.TimeZone != null)
            {
                // A DateTime tick is 100 ns, so 10,000,000 ticks make one second.
                long lTickSeconds = 10000000;
                // The cast truncates toward zero. For example, 90.7 s gives 90 s, which is
                // 900,000,000 ticks, and -0.5 s gives 0.
                long lOffsetTimeTicks = lTickSeconds * (long)dSecondsOffset;

                // 00:00 and 23:59:59.999 are the exact bounds a period must have to count as
                // full-day. Any other bounds, even 00:00-23:59:59, take the general path.
                var dtStartPointAfterMidnight = new TimeSpan(0, 0, 0);
                // 23:59:59.999 is 863,999,990,000 ticks, which is 10,000 ticks (1 ms) short of
                // TimeSpan.TicksPerDay.
                var dtEndPointBeforeMidnight = new TimeSpan(0,23,59,59,999); // 23:59:59.999

                // The starttimes saved in the list must be unambigious when the list is used
                DateTime dtNow = locale.TimeZone.ToLocalTime(GetUTCNow());
                // Local now is stepped forward one day at a time until it reaches Sunday; no step
                // is taken if today is Sunday. For example, Wednesday 14:00 becomes Sunday 14:00,
                // four days later.
                while (dtNow.DayOfWeek != DayOfWeek.Sunday)
                    dtNow = dtNow.AddDays(1);
                // Subtracting TimeOfDay turns that Sunday 14:00 into Sunday 00:00 local, which
                // anchors the whole week.
                dtNow = dtNow.AddTicks(-dtNow.TimeOfDay.Ticks); // Set to the start of the day
                // Seven local midnights are needed, one for each weekday that a period can flag.
                var lstEalierWeeks = new DateTime[7];
                for (int i = 0; i < lstEalierWeeks.Length; i++)
                {
                    // Index i is Sunday plus i days, which matches the System.DayOfWeek numbering
                    // from Sunday 0 to Saturday 6. Every entry has a TimeOfDay of 0.
                    lstEalierWeeks[i] = dtNow.AddDays(i);
                }

                // Periods and then days are visited in order, and results are appended without
                // sorting or de-duplication. Overlapping periods can therefore add the same
                // instant more than once.
                foreach (DayOfWeekPeriod dowp in Periods)
                {
                    // Only periods of exactly 00:00:00 to 23:59:59.999 take the full-day path. A
                    // full-day period with Outside adds no start times at all.
                    if (dowp.StartTimeOfDay == dtStartPointAfterMidnight && dowp.StopTimeOfDay == dtEndPointBeforeMidnight)
                    {
                        // This means a full day period. When using EvaluationMethod = Inside, the preconditions evaluates to always true,
                        // but it is still a odw period defining a precondition. Therefore, the start time of precondition has to be created 

                        if (dowp.EvaluationMethod == PeriodEvaluationMethod.Inside)
                        {
                            // DayOfWeek is a combined flags value tested bit by bit. A period
                            // flagged Saturday and Sunday yields one candidate in this block and
                            // another in the Saturday block.
                            if ((dowp.DayOfWeek &  PeriodDayOfWeek.Sunday) == PeriodDayOfWeek.Sunday)
                            {
                                // TimeOfDay is 0 here, so the test reduces to an offset below
                                // 864,000,000,000 ticks (86,400 s). An offset of 86,399 s passes;
                                // 86,400 s fails and is logged. A negative offset passes and moves
                                // the candidate before Sunday midnight.
                                if (lstEalierWeeks[0].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[0].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Sunday. Event rule activity interval start time is too close midnight.");
                            }
                            // Index 1 is Monday 00:00. With offset 0, a period flagged Monday and
                            // Friday yields Monday 00:00 here and Friday 00:00 further down, each
                            // converted to UTC before it is stored.
                            if ((dowp.DayOfWeek &  PeriodDayOfWeek.Monday) == PeriodDayOfWeek.Monday)
                            {
                                if (lstEalierWeeks[1].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[1].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Monday. Event rule activity interval start time is too close midnight.");
                            }
                            // Index 2 is Tuesday 00:00, with the same rule that the offset must
                            // stay below one day.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Tuesday) == PeriodDayOfWeek.Tuesday)
                            {
                                if (lstEalierWeeks[2].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[2].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Tuesday. Event rule activity interval start time is too close midnight.");
                            }
                            // Index 3 is Wednesday 00:00; the candidate is kept only if the
                            // period's Contains accepts its UTC form.
                            if ((dowp.DayOfWeek &  PeriodDayOfWeek.Wednesday) == PeriodDayOfWeek.Wednesday)
                            {
                                if (lstEalierWeeks[3].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[3].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Wednesday. Event rule activity interval start time is too close midnight.");
                            }
                            // Index 4 is Thursday 00:00. A day whose offset overflows is logged
                            // and skipped, while the other flagged days are still processed.
                            if ((dowp.DayOfWeek &  PeriodDayOfWeek.Thursday) == PeriodDayOfWeek.Thursday)
                            {
                                if (lstEalierWeeks[4].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[4].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Thursday. Event rule activity interval start time is too close midnight.");
                            }
                            // Index 5 is Friday 00:00, checked against the same day limit as the
                            // other days.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Friday) == PeriodDayOfWeek.Friday)
                            {
                                if (lstEalierWeeks[5].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[5].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Friday. Event rule activity interval start time is too close midnight.");
                            }
                            // Index 6 is Saturday 00:00, the last day of the anchored week.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Saturday) == PeriodDayOfWeek.Saturday)
                            {
                                if (lstEalierWeeks[6].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[6].Ticks + lOffsetTimeTicks), locale , lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Saturday. Event rule activity interval start time is too close midnight.");
                            } 
                        }
                    }
                    else
                    {
                        // Every period not exactly 00:00-23:59:59.999 comes here, for both Inside
                        // and Outside, and is handled from its StartTimeOfDay.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Sunday) == PeriodDayOfWeek.Sunday)
                        {
                            // The guard adds StartTimeOfDay to the offset. A start of 08:00 with a
                            // 3,600 s offset gives 9 h, which is under 24 h and passes. A start of
                            // 23:30 with the same offset gives 24.5 h, which fails and logs the
                            // Sunday overflow.
                            if (lstEalierWeeks[0].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // For Outside, the day's midnight is offered
                                    // as well as the period start. m_AddToListIfContained drops
                                    // whichever of the two the period does not contain.
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[0].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    // If Contains accepts both candidates, both are added. A
                                    // period starting at 00:00 offers the same instant twice here.
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[0].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[0].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Sunday. Event rule activity interval start time is too close midnight.");
                        }

                        // Monday works like Sunday. For Inside 08:00-17:00 with offset 0, the only
                        // candidate is Monday 08:00 local, added only if Contains accepts its UTC
                        // form.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Monday) == PeriodDayOfWeek.Monday)
                        {
                            // The midnight candidate of the Outside branch is not tested
                            // separately; only start plus offset is checked against the day
                            // length.
                            if (lstEalierWeeks[1].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[1].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[1].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[1].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);               
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Monday. Event rule activity interval start time is too close midnight.");
                        }

                        // Tuesday, index 2, uses the same start-based guard and the same Outside
                        // and Inside candidates.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Tuesday) == PeriodDayOfWeek.Tuesday)
                        {
                            if (lstEalierWeeks[2].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[2].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[2].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[2].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Tuesday. Event rule activity interval start time is too close midnight.");
                        }

                        // Wednesday, index 3. With Outside and an offset of 60 s, the candidates
                        // are 00:01 and start plus 1 minute.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Wednesday) == PeriodDayOfWeek.Wednesday)
                        {
                            if (lstEalierWeeks[3].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[3].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[3].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[3].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                            }
                           else
                                m_nlog.Error("Scheduling day overflow on Wednesday. Event rule activity interval start time is too close midnight.");
                        }

                        // Thursday, index 4; an overflow here skips only Thursday for this period.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Thursday) == PeriodDayOfWeek.Thursday)
                        {
                            if (lstEalierWeeks[4].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[4].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[4].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[4].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Thursday. Event rule activity interval start time is too close midnight.");
                        }

                        // Friday, index 5, with the same two-candidate Outside rule.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Friday) == PeriodDayOfWeek.Friday)
                        {
                            if (lstEalierWeeks[5].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[5].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[5].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[5].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Friday. Event rule activity interval start time is too close midnight.");
                        }

                        // Saturday, index 6, completes the week for this period before the loop
                        // moves to the next one.
                        if ((dowp.DayOfWeek &  PeriodDayOfWeek.Saturday) == PeriodDayOfWeek.Saturday)
                        {
                            if (lstEalierWeeks[6].AddTicks(dowp.StartTimeOfDay.Ticks).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[6].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[6].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                }
                                else
                                    m_AddToListIfContained(dowp, new DateTime(lstEalierWeeks[6].AddTicks(dowp.StartTimeOfDay.Ticks).Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Saturday. Event rule activity interval start time is too close midnight.");
                        }
                    }
                }
            }
            else
            {
                // The list stays empty, and no start times are produced for this application.
                m_nlog.Error("TimeZone not found: Start time list in UTC could not be created.");
            }
            return lstStartTimes;
        }


        /// <summary>
        /// Gets a list of DayOfWeekPeriod periods stop times
        /// </summary>
        /// <param name="dSecondsOffset">the interval in seconds to offset the period start times (for addtional evalutation)</param>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public List<DateTime> GetStopTimeList(double dSecondsOffset, int iApplicationID)
        {
            // Despite its name, this list collects stop instants, stored in UTC.
            List<DateTime> lstStartTimes = new List<DateTime>();

            // Uses the one-argument CreateLocale, while Contains and GetStartTimeList also pass
            // the server's languages path.
            Locale locale = LocaleFactory.CreateLocale(iApplicationID);
            if (locale != null && locale.TimeZone != null)
            {
                long lTickSeconds = 10000000;
                // Uses the same whole-second truncation as the start list; an offset of 0 adds
                // nothing.
                long lOffsetTimeTicks = lTickSeconds * (long)dSecondsOffset;

                var dtStartPointAfterMidnight = new TimeSpan(0, 0, 0);
                var dtEndPointBeforeMidnight = new TimeSpan(0, 23, 59, 59, 999); // 23:59:59.999

                // The starttimes saved in the list must be unambigious when the list is used
                DateTime dtNow = locale.TimeZone.ToLocalTime(GetUTCNow());
                // Anchors to the same Sunday midnight as GetStartTimeList, so both lists describe
                // the same week.
                while (dtNow.DayOfWeek != DayOfWeek.Sunday)
                    dtNow = dtNow.AddDays(1);
                dtNow = dtNow.AddTicks(-dtNow.TimeOfDay.Ticks); // Set to the start of the day
                var lstEalierWeeks = new DateTime[7];
                for (int i = 0; i < lstEalierWeeks.Length; i++)
                {
                    lstEalierWeeks[i] = dtNow.AddDays(i);
                }

                // These end-of-day values are used only by the full-day Inside branch below.
                var lstStopTime = new DateTime[7]; // List of time when stop points start
                for (int i = 0; i < lstStopTime.Length; i++)
                {
                    // Entry i is day i at 23:59:59.999 local. For example, index 0 is Sunday
                    // 23:59:59.999.
                    lstStopTime[i] = dtNow.AddDays(i).Add(dtEndPointBeforeMidnight); // 23:59:59.999
                }

                foreach (DayOfWeekPeriod dowp in Periods)
                {
                    // Full-day Outside periods match here but add nothing, because only the Inside
                    // branch inside produces times.
                    if (dowp.StartTimeOfDay == dtStartPointAfterMidnight && dowp.StopTimeOfDay == dtEndPointBeforeMidnight)
                    {
                        // This means a full day period. When using EvaluationMethod = Inside, the preconditions evaluates to always true,
                        // but it is still a odw period defining a precondition. Therefore, the start time of precondition has to be created 

                        if (dowp.EvaluationMethod == PeriodEvaluationMethod.Inside)
                        {
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Sunday) == PeriodDayOfWeek.Sunday)
                            {
                                // TimeOfDay is 863,999,990,000 ticks, 10,000 below TicksPerDay.
                                // Offset 0 passes, but any positive offset is at least 10,000,000
                                // ticks and fails with a log entry. A negative offset moves the
                                // stop earlier.
                                if (lstStopTime[0].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[0].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Sunday. Event rule activity interval start time is too close midnight.");
                            }
                            // Monday's stop is 23:59:59.999 plus the offset. It is added through
                            // m_AddToListIfContained, so the period must contain its UTC form.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Monday) == PeriodDayOfWeek.Monday)
                            {
                                if (lstStopTime[1].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[1].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Monday. Event rule activity interval start time is too close midnight.");
                            }
                            // Tuesday uses the same end-of-day candidate and the same limit.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Tuesday) == PeriodDayOfWeek.Tuesday)
                            {
                                if (lstStopTime[2].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[2].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Tuesday. Event rule activity interval start time is too close midnight.");
                            }
                            // Wednesday, index 3, end-of-day candidate.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Wednesday) == PeriodDayOfWeek.Wednesday)
                            {
                                if (lstStopTime[3].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[3].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Wednesday. Event rule activity interval start time is too close midnight.");
                            }
                            // Thursday, index 4, end-of-day candidate.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Thursday) == PeriodDayOfWeek.Thursday)
                            {
                                if (lstStopTime[4].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[4].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Thursday. Event rule activity interval start time is too close midnight.");
                            }
                            // Friday, index 5, end-of-day candidate.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Friday) == PeriodDayOfWeek.Friday)
                            {
                                if (lstStopTime[5].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[5].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Friday. Event rule activity interval start time is too close midnight.");
                            }
                            // Saturday, index 6, end-of-day candidate.
                            if ((dowp.DayOfWeek & PeriodDayOfWeek.Saturday) == PeriodDayOfWeek.Saturday)
                            {
                                if (lstStopTime[6].TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                                    m_AddToListIfContained(dowp, new DateTime(lstStopTime[6].Ticks + lOffsetTimeTicks), locale, lstStartTimes);
                                else
                                    m_nlog.Error("Scheduling day overflow on Saturday. Event rule activity interval start time is too close midnight.");
                            }
                        }
                    }
                    else
                    {
                        // Inside ends at the period's stop time.
                        // Outside uses the start time instead. Example:
                        // 08:00-17:00 gives 17:00 for the whole-period method and 08:00 for the
                        // part-of-period method.
                        long lStopTime = dowp.EvaluationMethod == PeriodEvaluationMethod.Inside ? dowp.StopTimeOfDay.Ticks : dowp.StartTimeOfDay.Ticks;
                        // lStopTime is already chosen by the evaluation method. Each flagged day
                        // below adds that time of day plus the offset, counted from the day's
                        // midnight.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Sunday) == PeriodDayOfWeek.Sunday)
                        {
                            // Inside 08:00-17:00 with offset 0 gives 17 h, under 24 h, so it
                            // passes. Start 06:00 and stop 23:59:59.999 with Inside is not
                            // full-day, and with a 1 s offset it exceeds the day and is logged.
                            if (lstEalierWeeks[0].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                // Both branches build the same value, because the Inside/Outside
                                // difference is carried by lStopTime. Unlike the start list, no
                                // Contains check is made, so every guarded day adds exactly one
                                // instant.
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[0].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    // Converts the local wall-clock time with the locale's zone.
                                    // For example, 17:00 in a zone one hour ahead of UTC is stored
                                    // as 16:00 UTC.
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {
                                    DateTime dt = new DateTime(lstEalierWeeks[0].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Sunday. Event rule activity interval start time is too close midnight.");
                        }

                        // Monday, index 1, gets the same single UTC instant per period.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Monday) == PeriodDayOfWeek.Monday)
                        {
                            if (lstEalierWeeks[1].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[1].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[1].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Monday. Event rule activity interval start time is too close midnight.");
                        }

                        // Tuesday, index 2.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Tuesday) == PeriodDayOfWeek.Tuesday)
                        {
                            if (lstEalierWeeks[2].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[2].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[2].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Tuesday. Event rule activity interval start time is too close midnight.");
                        }

                        // Wednesday, index 3.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Wednesday) == PeriodDayOfWeek.Wednesday)
                        {
                            if (lstEalierWeeks[3].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[3].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[3].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Wednesday. Event rule activity interval start time is too close midnight.");
                        }

                        // Thursday, index 4.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Thursday) == PeriodDayOfWeek.Thursday)
                        {
                            if (lstEalierWeeks[4].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[4].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[4].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Thursday. Event rule activity interval start time is too close midnight.");
                        }

                        // Friday, index 5.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Friday) == PeriodDayOfWeek.Friday)
                        {
                            if (lstEalierWeeks[5].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[5].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {   // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[5].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Friday. Event rule activity interval start time is too close midnight.");
                        }

                        // Saturday, index 6; this is the last day added for this period.
                        if ((dowp.DayOfWeek & PeriodDayOfWeek.Saturday) == PeriodDayOfWeek.Saturday)
                        {
                            if (lstEalierWeeks[6].AddTicks(lStopTime).TimeOfDay.Ticks + lOffsetTimeTicks < TimeSpan.TicksPerDay)
                            {
                                if (dowp.EvaluationMethod == PeriodEvaluationMethod.Outside)
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[6].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                                else
                                {
                                    // Always store a UTC time in the start time list
                                    DateTime dt = new DateTime(lstEalierWeeks[6].AddTicks(lStopTime).Ticks + lOffsetTimeTicks);
                                    DateTime dtUTC = locale.TimeZone.ToUniversalTime(dt);
                                    lstStartTimes.Add(dtUTC);
                                }
                            }
                            else
                                m_nlog.Error("Scheduling day overflow on Saturday. Event rule activity interval start time is too close midnight.");
                        }
                    }
                }
            }
            else
            {
                // No stop times are produced, and the scheduling method then neither schedules nor
                // removes a task.
                m_nlog.Error("TimeZone not found: Start time list in UTC could not be created.");
            }
            // The result holds UTC values, in period order then day order, and is passed unchanged
            // to the scheduler trigger.
            return lstStartTimes;
        }

        /// <summary>
        /// Both list methods call this once to choose the anchoring week. Because it is protected
        /// virtual, a subclass can return another instant instead of the system clock.
        /// </summary>
        protected virtual DateTime GetUTCNow()
        {
            return DateTime.UtcNow;
        }


        /// <summary>
        /// dtLocal is a wall-clock time in the locale's zone, built from raw ticks. It is converted
        /// before the test so that Contains sees the same UTC form Evaluate uses.
        /// </summary>
        void m_AddToListIfContained(DayOfWeekPeriod period, DateTime dtLocal, Locale locale, List<DateTime> lstStartTimes)
        {
            // Always store a UTC time in the start time list
            DateTime dtUTC = locale.TimeZone.ToUniversalTime(dtLocal);
            // A candidate is kept only if the period accepts its UTC instant. This is how the
            // Outside branch keeps only one of its two offers.
            if (period.Contains(dtUTC, locale.TimeZone))
            {
                lstStartTimes.Add(dtUTC);
            }
            else
            {
                // A rejected candidate is only logged; processing goes on with the next candidate.
                m_nlog.Warn("Starttime {0} (local time) not added to list of starttimes because the time point would be outside the rule schedule.", dtLocal.ToLocalTime());
            }


        }

        /// <summary>
        /// Base data is written first, then one Periods element holding a Period element for each
        /// entry in list order.
        /// </summary>
        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            writer.WriteStartElement("Periods");
            foreach (DayOfWeekPeriod period in Periods)
            {
                writer.WriteStartElement("Period");
                // Times are written as Int64 ticks. For example, 08:00 is 288,000,000,000, which
                // the import turns back into the same TimeSpan.
                writer.WriteValue("StartTimeOfDay", period.StartTimeOfDay.Ticks);
                writer.WriteValue("StopTimeOfDay", period.StopTimeOfDay.Ticks);
                // The day flags and the evaluation method are written as their enum values and
                // read back through ReadValue with the same enum types.
                writer.WriteValue("DayOfWeek", period.DayOfWeek);
                writer.WriteValue("EvaluationMethod", period.EvaluationMethod);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The counterpart of ExportObjectDataXML. It reads the same element names, so the two must
        /// change together.
        /// </summary>
        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            // Clearing first makes an import replace the periods instead of appending to them. A
            // document with no Period nodes leaves the list empty, after which Evaluate and
            // Contains return false.
            Periods.Clear();
            // Selects Period children of Periods under the ggs prefix, the shape written by
            // ExportObjectDataXML.
            TemplateXmlNodeList periodNodes = node.SelectNodes("ggs:Periods/ggs:Period");
            foreach (TemplateXmlNode periodNode in periodNodes)
            {
                // Rebuilds the TimeSpan from the stored tick count, so the full-day bounds 0 and
                // 863,999,990,000 come back exact.
                TimeSpan startTimeOfDay = new TimeSpan(periodNode.ReadValue<Int64>("StartTimeOfDay"));
                TimeSpan stopTimeOfDay = new TimeSpan(periodNode.ReadValue<Int64>("StopTimeOfDay"));
                PeriodDayOfWeek dayOfWeek = periodNode.ReadValue<PeriodDayOfWeek>("DayOfWeek");
                PeriodEvaluationMethod evaluationMethod = periodNode.ReadValue<PeriodEvaluationMethod>("EvaluationMethod");

                DayOfWeekPeriod period = new DayOfWeekPeriod(startTimeOfDay, stopTimeOfDay, dayOfWeek, evaluationMethod);

                // Periods are appended in document order, so the order of the exported list is
                // kept.
                Periods.Add(period);
            }
        }

        /// <summary>
        /// Creating an evaluator runs the same scheduling step as an update.
        /// </summary>
        public override void OnNew(EventExpressionEvaluator evaluator)
        {
                 m_ScheduleTasksAtDayOfWeekPeriodStopTimes(evaluator); 
        }

        /// <summary>
        /// Every update re-runs the step, so switching FinishOnPreCondition off or making the
        /// periods always active removes the task.
        /// </summary>
        public override void OnUpdated(EventExpressionEvaluator evaluator)
        {
                m_ScheduleTasksAtDayOfWeekPeriodStopTimes(evaluator);
        }

        private  void m_ScheduleTasksAtDayOfWeekPeriodStopTimes(EventExpressionEvaluator evaluator)
        {
            // A single Always period never stops, so no task is scheduled for it; that case falls
            // to the removal branch instead.
            if (evaluator.FinishOnPreCondition && !IsAlwaysActive())
            {
                // Offset 0 keeps each stop at the period's own time. The values are UTC, as
                // GetStopTimeList produces them.
                List<DateTime> lstStopPointLocalTime = GetStopTimeList(0, evaluator.ApplicationID);
                // When the list is empty, nothing is scheduled and any existing task is left
                // untouched.
                if (lstStopPointLocalTime.Count > 0 )
                {
                    IScheduler scheduler = new SchedulerManager().GetDefaultScheduler();

                    // These parameters are handed to the task, identifying the application and the
                    // evaluator to finish.
                    Dictionary<string, ITaskParameter> parameters = new Dictionary<string, ITaskParameter>();
                    parameters.Add("ApplicationID", new GenericParameter(evaluator.ApplicationID));
                    parameters.Add("EventExpressionEvaluatorID", new GenericParameter(evaluator.ID));
                    parameters.Add("FinishOnPreCondition", new GenericParameter(true));

                    // The name depends only on the evaluator ID, so the removal branch can rebuild
                    // it to find the task.
                    string taskName = evaluator.ID + "_FinishOnPreCondition"; // Note: If parameter changed, taskname has to.

                    // The task is grouped as EventRule_ plus the ID. The trigger's zone comes from
                    // the current session's locale, not from the application locale used to
                    // compute the stop times.
                    scheduler.Schedule(new TaskDescription(taskName, "EventRule_" + evaluator.ID, typeof(ScheduledEventExpressionEvaluatorTask), parameters),
                           new WeeklySchemaTrigger(lstStopPointLocalTime, Privitix.Directory.Session.CurrentSession.Locale.TimeZone));
                }
            }
            else // ScheduleTasksAtDayOfWeekPeriodStopTimes is off
            {
                // Runs when finishing on precondition is off or the periods are always active.
                Privitix.Scheduling.IScheduler scheduler = new Privitix.Scheduling.SchedulerManager().GetDefaultScheduler();
                // Rebuilds the same name used for scheduling; a mismatch would leave the old task
                // in place.
                Privitix.Scheduling.ITaskDescription task = scheduler.GetTask(evaluator.ID + "_FinishOnPreCondition"); // Must use unchanged parameters as for scheduled task id (See above)
                // GetTask returns null when no task of that name exists, for example when nothing
                // was ever scheduled, and then nothing is removed.
                if (task != null)
                    scheduler.RemoveTask(task);
            }
        }
    }
}
