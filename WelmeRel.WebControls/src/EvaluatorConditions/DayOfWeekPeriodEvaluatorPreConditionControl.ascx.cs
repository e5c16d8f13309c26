/*
 * Edits a weekly activation schedule for an evaluator pre-condition, stored as DayOfWeekPeriod
 * entries. ToEvaluatorPreCondition reads the form. It builds either one all-week, all-day Inside
 * period, or up to three periods from per-day radio buttons: active all day, inactive all day, or
 * active between two chosen times. FromEvaluatorPreCondition checks the type and hands the object
 * to BindControl. BindControl refills the time drop-downs and sets the radio buttons and times
 * back from the stored periods. Both directions must use the same encodings: the full-day span,
 * the 23:59 end-of-day substitution and the swapped start and stop of overnight spans.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;
using Privitix.Time;
using Privitix.DAO;

using NLog;

using WelmeRel.Online.Event;

namespace WelmeRel.WebControls.EvaluatorConditions
{
    /// <summary>
    /// Implements IEvaluatorPreConditionControl, so a host can load a stored pre-condition into the
    /// form with FromEvaluatorPreCondition and read the edited form back with
    /// ToEvaluatorPreCondition.
    /// </summary>
    public class DayOfWeekPeriodEvaluatorPreConditionControl : UserControlBase, IEvaluatorPreConditionControl
    {
        /// <summary>
        /// Top-level choice between always active and a custom schedule; the per-day settings below
        /// are only read when saving if the custom option is checked.
        /// </summary>
        protected RadioButton RadioButtonAlwaysActive;
        protected RadioButton RadioButtonActiveOnCustomSchedule;
        /// <summary>
        /// Panel holding the per-day settings; its style attribute is rewritten to show or hide it.
        /// </summary>
        protected HtmlGenericControl DivActiveOnCustomScedule;
        /// <summary>
        /// The four time drop-downs are shared by every day set to the at-time option, so all such
        /// days get one common start and stop time. Item values are unpadded numbers ("6", not
        /// "06").
        /// </summary>
        protected DropDownList DropDownListActivateAtHours;
        protected DropDownList DropDownListActivateAtMinutes;
        protected DropDownList DropDownListInactivateAtHours;
        protected DropDownList DropDownListInactivateAtMinutes;
        /// <summary>
        /// Each day has three radio buttons: at a time, active all day, inactive all day. Saving
        /// folds the checked days of each mode into one PeriodDayOfWeek flag set; binding checks
        /// exactly one of a day's three when that day appears in a stored period.
        /// </summary>
        protected RadioButton RadioButtonMondayActivateInactivateAtTime;
        protected RadioButton RadioButtonTuesdayActivateInactivateAtTime;
        protected RadioButton RadioButtonWednesdayActivateInactivateAtTime;
        protected RadioButton RadioButtonThursdayActivateInactivateAtTime;
        protected RadioButton RadioButtonFridayActivateInactivateAtTime;
        protected RadioButton RadioButtonSaturdayActivateInactivateAtTime;
        protected RadioButton RadioButtonSundayActivateInactivateAtTime;
        protected RadioButton RadioButtonMondayActiveAllDay;
        protected RadioButton RadioButtonTuesdayActiveAllDay;
        protected RadioButton RadioButtonWednesdayActiveAllDay;
        protected RadioButton RadioButtonThursdayActiveAllDay;
        protected RadioButton RadioButtonFridayActiveAllDay;
        protected RadioButton RadioButtonSaturdayActiveAllDay;
        protected RadioButton RadioButtonSundayActiveAllDay;
        protected RadioButton RadioButtonMondayInactiveAllDay;
        protected RadioButton RadioButtonTuesdayInactiveAllDay;
        protected RadioButton RadioButtonWednesdayInactiveAllDay;
        protected RadioButton RadioButtonThursdayInactiveAllDay;
        protected RadioButton RadioButtonFridayInactiveAllDay;
        protected RadioButton RadioButtonSaturdayInactiveAllDay;
        protected RadioButton RadioButtonSundayInactiveAllDay;

        /// <summary>
        /// Records load and period-construction failures, which are otherwise swallowed so that
        /// saving still returns a precondition.
        /// </summary>
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs late in the page cycle and replaces the whole style attribute, so it decides the
        /// panel's final visibility and padding from the radio state at render time, whatever
        /// BindControl wrote earlier.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (RadioButtonActiveOnCustomSchedule.Checked)
            {
                DivActiveOnCustomScedule.Attributes["style"] = "padding: 2px 2px 0px 0px; visibility:visible; display:block;";
            }
            else
            {
                DivActiveOnCustomScedule.Attributes["style"] = "padding: 2px 2px 0px 0px; visibility:hidden; display:none;";
            }

            base.OnPreRender(e);
        }

        #region IEvaluatorPreConditionControl Members

        /// <summary>
        /// A positive ID loads the stored record first so the result keeps its identity, then its
        /// periods are cleared so only the form's periods remain; zero or a negative ID gives a new
        /// object. The object is returned even when loading or period creation failed; those
        /// failures are only logged.
        /// </summary>
        public EvaluatorPreCondition ToEvaluatorPreCondition(int iEvaluatorConditionID)
        {
            DayOfWeekPeriodEvaluatorPreCondition dayOfWeekPeriodPreCondition = new DayOfWeekPeriodEvaluatorPreCondition();

            if (iEvaluatorConditionID > 0)
            {
                try
                {
                    dayOfWeekPeriodPreCondition.LoadByID(iEvaluatorConditionID);
                    dayOfWeekPeriodPreCondition.Periods.Clear();
                }
                catch (NotFoundException nfe)
                {
                    // A missing record is logged and the new, unloaded object is returned in its
                    // place.
                    m_nlog.Error("Error loading evaluator having ID:" + iEvaluatorConditionID + ". Message:" + nfe.Message);
                }
            }

            // The name is overwritten on every call, including on a loaded record.
            dayOfWeekPeriodPreCondition.Name = "Day of week evaluator pre condition";
            
            if (RadioButtonAlwaysActive.Checked)
            {
                // Always active
                try
                {
                    // Always active is stored as one Inside period covering all seven days from
                    // 00:00:00 to 23:59:59.999; BindControl recognises exactly this shape to check
                    // RadioButtonAlwaysActive again.
                    DayOfWeekPeriod dayOfWeekPeriod = new DayOfWeekPeriod(new System.TimeSpan(0, 0, 0), new System.TimeSpan(0, 23, 59, 59, 999), PeriodDayOfWeek.Monday | PeriodDayOfWeek.Tuesday | PeriodDayOfWeek.Wednesday | PeriodDayOfWeek.Thursday | PeriodDayOfWeek.Friday | PeriodDayOfWeek.Saturday | PeriodDayOfWeek.Sunday, PeriodEvaluationMethod.Inside);
                    dayOfWeekPeriodPreCondition.Periods.Add(dayOfWeekPeriod);
                }
                catch (System.ArgumentException ae)
                {
                    m_nlog.Error("Error creating a DayOfWeekPeriod. Message:" + ae.Message);
                }
            }
            else
            {
                // Active / Inactive all day
                // Get the days for which the whole day will be Active
                PeriodDayOfWeek pdwActivateAll = 0;
                // Flags are combined with OR; for example, Monday and Friday checked gives Monday
                // | Friday, which is stored as a single period covering both days.
                if (RadioButtonMondayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Monday;
                if (RadioButtonTuesdayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Tuesday;
                if (RadioButtonWednesdayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Wednesday;
                if (RadioButtonThursdayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Thursday;
                if (RadioButtonFridayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Friday;
                if (RadioButtonSaturdayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Saturday;
                if (RadioButtonSundayActiveAllDay.Checked) pdwActivateAll = pdwActivateAll | PeriodDayOfWeek.Sunday;

                // A zero flag set means no day chose this mode, and no period is added. If no day
                // has any mode, the result has no periods at all, and BindControl then leaves the
                // radio buttons as they are.
                if (pdwActivateAll > 0)
                {                    
                    try
                    {
                        // Active-all-day days use the full-day span with Inside.
                        DayOfWeekPeriod dayOfWeekPeriod = new DayOfWeekPeriod(new System.TimeSpan(0, 0, 0), new System.TimeSpan(0, 23, 59, 59, 999), pdwActivateAll, PeriodEvaluationMethod.Inside);
                        dayOfWeekPeriodPreCondition.Periods.Add(dayOfWeekPeriod);
                    }
                    catch (System.ArgumentException ae)
                    {
                        m_nlog.Error("Error creating a DayOfWeekPeriod. Message:" + ae.Message);
                    }
                }

                // get the days for which the whole day will be Inactive
                PeriodDayOfWeek pdwInactivateAll = 0;
                if (RadioButtonMondayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Monday;
                if (RadioButtonTuesdayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Tuesday;
                if (RadioButtonWednesdayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Wednesday;
                if (RadioButtonThursdayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Thursday;
                if (RadioButtonFridayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Friday;
                if (RadioButtonSaturdayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Saturday;
                if (RadioButtonSundayInactiveAllDay.Checked) pdwInactivateAll = pdwInactivateAll | PeriodDayOfWeek.Sunday;

                if (pdwInactivateAll > 0)
                {
                    try
                    {
                        // Inactive-all-day days use the same full-day span but with Outside, which
                        // is how BindControl tells them apart from active-all-day days.
                        DayOfWeekPeriod dayOfWeekPeriod = new DayOfWeekPeriod(new System.TimeSpan(0, 0, 0), new System.TimeSpan(0, 23, 59, 59, 999), pdwInactivateAll, PeriodEvaluationMethod.Outside);
                        dayOfWeekPeriodPreCondition.Periods.Add(dayOfWeekPeriod);
                    }
                    catch (System.ArgumentException ae)
                    {
                        m_nlog.Error("Error creating a DayOfWeekPeriod. Message:" + ae.Message);
                    }
                }

                // get the days for which we will activate/inactivate at specified time interval
                PeriodDayOfWeek pdwActivateInactivate = 0;
                if (RadioButtonMondayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Monday;
                if (RadioButtonTuesdayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Tuesday;
                if (RadioButtonWednesdayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Wednesday;
                if (RadioButtonThursdayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Thursday;
                if (RadioButtonFridayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Friday;
                if (RadioButtonSaturdayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Saturday;
                if (RadioButtonSundayActivateInactivateAtTime.Checked) pdwActivateInactivate = pdwActivateInactivate | PeriodDayOfWeek.Sunday;

                if (pdwActivateInactivate > 0)
                {
                    // int.Parse depends on the drop-down values being the plain numbers written by
                    // PopulateDropDowns.
                    int iHoursActivate = int.Parse(DropDownListActivateAtHours.SelectedValue);
                    int iMinutesActivate = int.Parse(DropDownListActivateAtMinutes.SelectedValue);
                    int iHoursInactivate = int.Parse(DropDownListInactivateAtHours.SelectedValue);
                    int iMinutesInactivate = int.Parse(DropDownListInactivateAtMinutes.SelectedValue);

                    // Seconds are always zero, so times are precise only to the minute.
                    TimeSpan tsStart = new System.TimeSpan(iHoursActivate, iMinutesActivate, 0);
                    TimeSpan tsEnd = new System.TimeSpan(iHoursInactivate, iMinutesInactivate, 0);

                    // 23:59 is stretched to 23:59:59.999 so it equals the full-day end used
                    // elsewhere; BindControl maps that value back to 23 and 59. As a result,
                    // choosing 00:00 to 23:59 yields the same span as active all day and is read
                    // back as active all day.
                    if (iHoursActivate == 23 && iMinutesActivate == 59) tsStart = new System.TimeSpan(0, 23, 59, 59, 999);
                    if (iHoursInactivate == 23 && iMinutesInactivate == 59) tsEnd = new System.TimeSpan(0, 23, 59, 59, 999);

                    // if hours exceedes 24, the active period should invert active state
                    PeriodEvaluationMethod peEvaluationMethod = PeriodEvaluationMethod.Inside;

                    try
                    {
                        DayOfWeekPeriod dayOfWeekPeriod = null;

                        // A start later than the stop means an overnight span. Example: activate
                        // 22:00 and inactivate 06:00 gives a period from 06:00 to 22:00 with
                        // Outside, so the days are active outside that daytime window. Equal times
                        // keep Inside and give a zero-length span.
                        if (iHoursActivate > iHoursInactivate || (iHoursActivate == iHoursInactivate && iMinutesActivate > iMinutesInactivate))
                        {
                            peEvaluationMethod = PeriodEvaluationMethod.Outside;
                            // Start and stop are passed swapped so the period's start is the
                            // earlier time; BindControl swaps them back into the drop-downs for
                            // Outside periods.
                            dayOfWeekPeriod = new DayOfWeekPeriod(tsEnd, tsStart, pdwActivateInactivate, peEvaluationMethod);
                            
                        }
                        else
                        {
                            dayOfWeekPeriod = new DayOfWeekPeriod(tsStart, tsEnd, pdwActivateInactivate, peEvaluationMethod);
                        }

                        dayOfWeekPeriodPreCondition.Periods.Add(dayOfWeekPeriod);
                    }
                    catch (System.ArgumentException ae)
                    {
                        // Constructor argument errors are logged and the period is dropped, so the
                        // returned precondition has no period for these days.
                        m_nlog.Error("Error creating a DayOfWeekPeriod. Message:" + ae.Message);
                    }
                }
            }

            return dayOfWeekPeriodPreCondition;
        }


        /// <summary>
        /// Accepts only a DayOfWeekPeriodEvaluatorPreCondition; null or any other type is logged
        /// and rejected with ArgumentException before any control is touched.
        /// </summary>
        public void FromEvaluatorPreCondition(WelmeRel.Online.Event.EvaluatorPreCondition evaluatorPreCondition)
        {
            DayOfWeekPeriodEvaluatorPreCondition dayOfWeekPeriodPreCondition = evaluatorPreCondition as DayOfWeekPeriodEvaluatorPreCondition;

            if (dayOfWeekPeriodPreCondition == null)
            {
                m_nlog.Error("The supplied EvaluatorPreCondition was not of type DayOfWeekPeriodEvaluatorPreCondition");
                throw new System.ArgumentException("The supplied EvaluatorPreCondition was not of type DayOfWeekPeriodEvaluatorPreCondition");
            }

            BindControl(dayOfWeekPeriodPreCondition);
        }


        #endregion

        #region binding data

        /// <summary>
        /// Refills the drop-downs with their defaults first, then overlays the stored values. With
        /// no periods, nothing else changes, so the radio buttons keep their current state.
        /// </summary>
        private void BindControl(DayOfWeekPeriodEvaluatorPreCondition dayOfWeekPeriodPreCondition)
        {
            PopulateDropDowns();

            if (dayOfWeekPeriodPreCondition.Periods.Count > 0)
            {
                // Reference full-day span; periods with exactly this start and stop are treated as
                // all-day entries.
                TimeSpan tsStart = new System.TimeSpan(0, 0, 0);
                TimeSpan tsEnd = new System.TimeSpan(0, 23, 59, 59, 999);

                // determine if radiobutton always activ should be checked
                if (!(dayOfWeekPeriodPreCondition.Periods.Count == 1 &&
                    dayOfWeekPeriodPreCondition.Periods[0].EvaluationMethod == PeriodEvaluationMethod.Inside &&
                    dayOfWeekPeriodPreCondition.Periods[0].DayOfWeek == (PeriodDayOfWeek.Monday | PeriodDayOfWeek.Tuesday | PeriodDayOfWeek.Wednesday | PeriodDayOfWeek.Thursday | PeriodDayOfWeek.Friday | PeriodDayOfWeek.Saturday | PeriodDayOfWeek.Sunday) &&
                    dayOfWeekPeriodPreCondition.Periods[0].StartTimeOfDay == tsStart &&
                    dayOfWeekPeriodPreCondition.Periods[0].StopTimeOfDay == tsEnd))
                {
                    // Anything other than the single all-week, all-day Inside period counts as
                    // custom. Examples are that same period with one day missing, or two periods
                    // that together cover the week.
                    RadioButtonAlwaysActive.Checked = false;
                    RadioButtonActiveOnCustomSchedule.Checked = true;
                    // This style is replaced again in OnPreRender.
                    DivActiveOnCustomScedule.Attributes["style"] = "padding: 2px 2px 20px 20px; visibility:visible; display:block;";

                    // bind data for custom settings
                    foreach (DayOfWeekPeriod dayOfWeekPeriod in dayOfWeekPeriodPreCondition.Periods)
                    {
                        // Full-day periods set days to active or inactive all day and skip the
                        // time drop-downs; for a day in several periods, the later period wins.
                        if (dayOfWeekPeriod.StartTimeOfDay == tsStart && dayOfWeekPeriod.StopTimeOfDay == tsEnd)
                        {
                            // inactivate or activate all-day for checked days
                            if (dayOfWeekPeriod.EvaluationMethod == PeriodEvaluationMethod.Inside)
                            {
                                // A day belongs to the period when its flag bit is set in the
                                // period's DayOfWeek.
                                if ((PeriodDayOfWeek.Monday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Monday)
                                {
                                    RadioButtonMondayActiveAllDay.Checked = true;
                                    RadioButtonMondayInactiveAllDay.Checked = false;
                                    RadioButtonMondayActivateInactivateAtTime.Checked = false;
                                }

                                if ((PeriodDayOfWeek.Tuesday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Tuesday)
                                {
                                    RadioButtonTuesdayActiveAllDay.Checked = true;
                                    RadioButtonTuesdayInactiveAllDay.Checked = false;
                                    RadioButtonTuesdayActivateInactivateAtTime.Checked = false;
                                }

                                if ((PeriodDayOfWeek.Wednesday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Wednesday)
                                {
                                    RadioButtonWednesdayActiveAllDay.Checked = true;
                                    RadioButtonWednesdayInactiveAllDay.Checked = false;
                                    RadioButtonWednesdayActivateInactivateAtTime.Checked = false;
                                }

                                if ((PeriodDayOfWeek.Thursday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Thursday)
                                {
                                    RadioButtonThursdayActiveAllDay.Checked = true;
                                    RadioButtonThursdayInactiveAllDay.Checked = false;
                                    RadioButtonThursdayActivateInactivateAtTime.Checked = false;
                                }

                                if ((PeriodDayOfWeek.Friday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Friday)
                                {
                                    RadioButtonFridayActiveAllDay.Checked = true;
                                    RadioButtonFridayInactiveAllDay.Checked = false;
                                    RadioButtonFridayActivateInactivateAtTime.Checked = false;
                                }

                                if ((PeriodDayOfWeek.Saturday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Saturday)
                                {
                                    RadioButtonSaturdayActiveAllDay.Checked = true;
                                    RadioButtonSaturdayInactiveAllDay.Checked = false;
                                    RadioButtonSaturdayActivateInactivateAtTime.Checked = false;
                                }

                                if ((PeriodDayOfWeek.Sunday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Sunday)
                                {
                                    RadioButtonSundayActiveAllDay.Checked = true;
                                    RadioButtonSundayInactiveAllDay.Checked = false;
                                    RadioButtonSundayActivateInactivateAtTime.Checked = false;
                                }

                            }
                            else if (dayOfWeekPeriod.EvaluationMethod == PeriodEvaluationMethod.Outside)
                            {
                                if (dayOfWeekPeriod.StartTimeOfDay == tsStart && dayOfWeekPeriod.StopTimeOfDay == tsEnd)
                                {
                                    if ((PeriodDayOfWeek.Monday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Monday)
                                    {
                                        RadioButtonMondayActiveAllDay.Checked = false;
                                        RadioButtonMondayInactiveAllDay.Checked = true;
                                        RadioButtonMondayActivateInactivateAtTime.Checked = false;
                                    }

                                    if ((PeriodDayOfWeek.Tuesday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Tuesday)
                                    {
                                        RadioButtonTuesdayActiveAllDay.Checked = false;
                                        RadioButtonTuesdayInactiveAllDay.Checked = true;
                                        RadioButtonTuesdayActivateInactivateAtTime.Checked = false;
                                    }

                                    if ((PeriodDayOfWeek.Wednesday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Wednesday)
                                    {
                                        RadioButtonWednesdayActiveAllDay.Checked = false;
                                        RadioButtonWednesdayInactiveAllDay.Checked = true;
                                        RadioButtonWednesdayActivateInactivateAtTime.Checked = false;
                                    }

                                    if ((PeriodDayOfWeek.Thursday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Thursday)
                                    {
                                        RadioButtonThursdayActiveAllDay.Checked = false;
                                        RadioButtonThursdayInactiveAllDay.Checked = true;
                                        RadioButtonThursdayActivateInactivateAtTime.Checked = false;
                                    }

                                    if ((PeriodDayOfWeek.Friday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Friday)
                                    {
                                        RadioButtonFridayActiveAllDay.Checked = false;
                                        RadioButtonFridayInactiveAllDay.Checked = true;
                                        RadioButtonFridayActivateInactivateAtTime.Checked = false;
                                    }

                                    if ((PeriodDayOfWeek.Saturday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Saturday)
                                    {
                                        RadioButtonSaturdayActiveAllDay.Checked = false;
                                        RadioButtonSaturdayInactiveAllDay.Checked = true;
                                        RadioButtonSaturdayActivateInactivateAtTime.Checked = false;
                                    }

                                    if ((PeriodDayOfWeek.Sunday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Sunday)
                                    {
                                        RadioButtonSundayActiveAllDay.Checked = false;
                                        RadioButtonSundayInactiveAllDay.Checked = true;
                                        RadioButtonSundayActivateInactivateAtTime.Checked = false;
                                    }
                                }
                            }

                            continue;
                        }


                        string sIHoursBeforeInactivate;
                        string sIHoursAfterInactivate;

                        string sIHoursBeforeActivate;
                        string sIHoursAfterActivate;

                        // Only time-of-day periods reach here. The full-day end is shown as 23:59,
                        // the inverse of the substitution in ToEvaluatorPreCondition.
                        if (dayOfWeekPeriod.StopTimeOfDay == tsEnd)
                        {
                            sIHoursBeforeInactivate = "23";
                            sIHoursAfterInactivate = "59";
                        }
                        else
                        {
                            // Hour and Minute of a DateTime built from the time-of-day ticks give
                            // the displayed time; seconds and milliseconds are dropped. Example:
                            // 22:30:00 gives "22" and "30", matching the unpadded item values.
                            DateTime dtInactivateAt = new DateTime(dayOfWeekPeriod.StopTimeOfDay.Ticks, DateTimeKind.Utc);
                            sIHoursBeforeInactivate = dtInactivateAt.Hour.ToString();
                            sIHoursAfterInactivate = dtInactivateAt.Minute.ToString();
                        }

                        // The same mapping applies to the start, so a start of 23:59:59.999 shows
                        // as 23:59.
                        if (dayOfWeekPeriod.StartTimeOfDay == tsEnd)
                        {
                            sIHoursBeforeActivate = "23";
                            sIHoursAfterActivate = "59";
                        }
                        else
                        {
                            DateTime dtActivateAt = new DateTime(dayOfWeekPeriod.StartTimeOfDay.Ticks, DateTimeKind.Utc);
                            sIHoursBeforeActivate = dtActivateAt.Hour.ToString();
                            sIHoursAfterActivate = dtActivateAt.Minute.ToString();
                        }

                        // For Outside periods, the stored stop is the activation time and the
                        // stored start is the deactivation time, undoing the swap made when
                        // saving. For example, a 06:00–22:00 Outside period shows activate 22:00
                        // and inactivate 06:00.
                        if (dayOfWeekPeriod.EvaluationMethod == PeriodEvaluationMethod.Inside)
                        {
                            // Setting SelectedValue needs an item with that value, which
                            // PopulateDropDowns supplied at the start of this method.
                            DropDownListActivateAtHours.SelectedValue = sIHoursBeforeActivate;
                            DropDownListActivateAtMinutes.SelectedValue = sIHoursAfterActivate;
                            DropDownListInactivateAtHours.SelectedValue = sIHoursBeforeInactivate;
                            DropDownListInactivateAtMinutes.SelectedValue = sIHoursAfterInactivate;
                        }
                        else
                        {
                            DropDownListActivateAtHours.SelectedValue = sIHoursBeforeInactivate;
                            DropDownListActivateAtMinutes.SelectedValue = sIHoursAfterInactivate;
                            DropDownListInactivateAtHours.SelectedValue = sIHoursBeforeActivate;
                            DropDownListInactivateAtMinutes.SelectedValue = sIHoursAfterActivate;
                        }

                        // Days of a time-of-day period get the at-time option. If several such
                        // periods exist, the drop-downs end up showing the last one's times.
                        if ((PeriodDayOfWeek.Monday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Monday)
                        {
                            RadioButtonMondayActiveAllDay.Checked = false;
                            RadioButtonMondayInactiveAllDay.Checked = false;
                            RadioButtonMondayActivateInactivateAtTime.Checked = true;
                        }

                        if ((PeriodDayOfWeek.Tuesday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Tuesday)
                        {
                            RadioButtonTuesdayActiveAllDay.Checked = false;
                            RadioButtonTuesdayInactiveAllDay.Checked = false;
                            RadioButtonTuesdayActivateInactivateAtTime.Checked = true;
                        }

                        if ((PeriodDayOfWeek.Wednesday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Wednesday)
                        {
                            RadioButtonWednesdayActiveAllDay.Checked = false;
                            RadioButtonWednesdayInactiveAllDay.Checked = false;
                            RadioButtonWednesdayActivateInactivateAtTime.Checked = true;
                        }

                        if ((PeriodDayOfWeek.Thursday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Thursday)
                        {
                            RadioButtonThursdayActiveAllDay.Checked = false;
                            RadioButtonThursdayInactiveAllDay.Checked = false;
                            RadioButtonThursdayActivateInactivateAtTime.Checked = true;
                        }

                        if ((PeriodDayOfWeek.Friday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Friday)
                        {
                            RadioButtonFridayActiveAllDay.Checked = false;
                            RadioButtonFridayInactiveAllDay.Checked = false;
                            RadioButtonFridayActivateInactivateAtTime.Checked = true;
                        }

                        if ((PeriodDayOfWeek.Saturday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Saturday)
                        {
                            RadioButtonSaturdayActiveAllDay.Checked = false;
                            RadioButtonSaturdayInactiveAllDay.Checked = false;
                            RadioButtonSaturdayActivateInactivateAtTime.Checked = true;
                        }

                        if ((PeriodDayOfWeek.Sunday & dayOfWeekPeriod.DayOfWeek) == PeriodDayOfWeek.Sunday)
                        {
                            RadioButtonSundayActiveAllDay.Checked = false;
                            RadioButtonSundayInactiveAllDay.Checked = false;
                            RadioButtonSundayActivateInactivateAtTime.Checked = true;
                        }
                    }
                }
                else
                {
                    // The stored value has exactly the always-active shape: the custom panel is
                    // hidden and the per-day controls are left untouched.
                    RadioButtonActiveOnCustomSchedule.Checked = false;
                    RadioButtonAlwaysActive.Checked = true;
                    DivActiveOnCustomScedule.Attributes["style"] = "padding: 2px 2px 20px 20px; visibility:hidden; display:none;";
                }
            }
        }

        /// <summary>
        /// Clears and refills the hour (0–23) and minute (0–59) lists. The shown text is
        /// zero-padded to two digits, while values are plain numbers, the form that BindControl's
        /// Hour/Minute strings and ToEvaluatorPreCondition's int.Parse calls use.
        /// </summary>
        private void PopulateDropDowns()
        {
            // reset drop down boxes to empty
            DropDownListActivateAtHours.Items.Clear();
            DropDownListActivateAtMinutes.Items.Clear();
            DropDownListInactivateAtHours.Items.Clear();
            DropDownListInactivateAtMinutes.Items.Clear();

            // populate hour drop down lists
            for (int i = 0; i < 24; i++)
            {
                string sValue = "";
                // Values below 10 are padded, e.g. 7 becomes "07"; 10 and above are used as they
                // are.
                if (i < 10)
                {
                    sValue = "0" + i.ToString();
                }
                else
                {
                    sValue += i.ToString();
                }

                DropDownListActivateAtHours.Items.Add(new ListItem(sValue, i.ToString()));
                DropDownListInactivateAtHours.Items.Add(new ListItem(sValue, i.ToString()));
            }

            // select current time
            DropDownListActivateAtHours.SelectedIndex = 6;
            DropDownListActivateAtMinutes.SelectedIndex = 0;
            DropDownListInactivateAtHours.SelectedIndex = 16;
            DropDownListInactivateAtMinutes.SelectedIndex = 0;

            // popuate minutes drop down lists
            for (int i = 0; i < 60; i++)
            {
                string sValue = "";
                if (i < 10)
                {
                    sValue = "0" + i.ToString();
                }
                else
                {
                    sValue += i.ToString();
                }

                DropDownListActivateAtMinutes.Items.Add(new ListItem(sValue, i.ToString()));
                DropDownListInactivateAtMinutes.Items.Add(new ListItem(sValue, i.ToString()));
            }
        }
        #endregion
    }
}
