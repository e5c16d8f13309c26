/*
 * Code-behind of the page that edits and shows stored event reports. It works by handling the
 * events of a StoredReportControl. On first load outside View mode, ReportPageInit fills the
 * controls. BindReport then copies a stored report's parameters into them. CollectReport reads
 * them back, runs the checks in order and writes Users, EventRuleID, EventRuleName, StoredName and
 * Period into the report; on the first failed check it cancels and shows a localized message
 * instead. RenderReport passes the viewer's XML and a language-specific XSLT to the Xml control.
 * The period handlers list earlier periods and replace the Period parameter when paging.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WelmeRel.Reports.Web.EventReport;
using Privitix.Collections;
using WelmeRel.Online;
using WelmeRel.Online.Event;
using System.IO;
using System.Resources;
using WelmeRel.Online.Reporting;
using System.Xml.XPath;
using System.Xml.Xsl;
using WelmeRel.Reports.Web;
using System.Xml;
using Privitix.Web.UI;
using NLog;
using WelmeRel.Reports.Event;
using Privitix.DAO;
using WelmeRel.VehicleTracker;

namespace WelmeRel.Reports.Web.EventReport
{
    using AppDef = WelmeRel.VehicleTracker.VehicleTrackerApplicationDefinition;

    public partial class EventReport : ReportPage
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cache behind EventExpressionEvaluatorSource, filled on its first read.
        /// </summary>
        private List<EventExpressionEvaluator> m_listEventExpressionEvaluatorSource = null;
       
        /// <summary>
        /// On first load in any mode other than View, fills the period labels, rule and user lists,
        /// weekday checkboxes and the hour drop-downs. In Edit mode ReportCreateorControl_BindReport
        /// then selects the stored values in them.
        /// </summary>
        protected override void ReportPageInit()
        {
            // The error text is cleared on every request, so a message set by CollectReport or
            // OnReportingError is shown only once.
            if (LabelError != null) { LabelError.Text = string.Empty; }
            if (!IsPostBack)
            {
                if (ReportCreateorControl.Mode != StoredReportControl.ReportMode.View)
                {
                    // Only populate these control when not viewing. Editing selects the
                    // values of the stored report in them.
                    RadioButtonDaily.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_DAILY"];
                    RadioButtonWeekly.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_WEEKLY"];
                    RadioButtonMonthly.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_MONTHLY"];
                    RadioButtonCustom.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_CUSTOM"];

                    // Event rules
                    DropDownListEventRules.DataTextField = "Name";
                    DropDownListEventRules.DataValueField = "ID";
                    DropDownListEventRules.DataSource = EventExpressionEvaluatorSource;
                    DropDownListEventRules.DataBind();

                    CheckBoxListUsers.DataTextField = "Name";
                    CheckBoxListUsers.DataValueField = "Id";
                    CheckBoxListUsers.DataSource = UserSource;
                    CheckBoxListUsers.DataBind();

                    // Days in week
                    ChekcBoxListDaysInWeek.Items.Clear();
                    // The composite values Weekdays, Weekend and All are skipped, so each checkbox
                    // value is a single day flag that CollectReport can OR together.
                    foreach (DaysInWeek day in Enumerable.GetEnumeration(DaysInWeek.All))
                    {
                        if (day != DaysInWeek.Weekdays && day != DaysInWeek.Weekend && day != DaysInWeek.All)
                        {
                            string strDay = WebContext.Locale.Lang["GenericComponents"].Server["WEEKDAY_" + day.ToString().ToUpper()];
                            ListItem item = new ListItem(strDay, ((int)day).ToString());
                            // Preselects every day whose flag shares a bit with All.
                            item.Selected = ((int)day & (int)DaysInWeek.All) != 0;
                            ChekcBoxListDaysInWeek.Items.Add(item);
                        }
                    }
                    
                    // Time spans
                    DateTime now = DateTime.UtcNow;
                    // Both lists use the hour index 0 to 23 as their value. From labels the start
                    // of that hour and To labels the hour after it, so value 8 reads 08:00 in From
                    // and 09:00 in To. Value 23 in To reads as midnight. The label uses the
                    // current culture's short time format.
                    for (int i = 0; i < 24;i++ )
                    {
                        DropDownListTimeFilterFrom.Items.Add(new ListItem(new DateTime(now.Year,1,1,i,0,0).ToShortTimeString(), i.ToString()));
                        DropDownListTimeFilterTo.Items.Add(new ListItem(new DateTime(now.Year, 1, 1, 0, 0, 0).AddHours(i + 1).ToShortTimeString(), i.ToString()));
                    }
                }
            }
        }


        /// <summary>
        /// This runs only on the first request, after ReportPageInit has filled the lists, so the
        /// stored values can be selected in them. The stored report must contain the EventRuleID,
        /// Users and Period keys.
        /// </summary>
        protected void ReportCreateorControl_BindReport(object sender, StoredReportControl.ReportEventArgs e)
        {
            if (!IsPostBack)
            {
                TextBoxReportName.Text = e.Report.Name;

                #region Set event rules, users

                DropDownListEventRules.SelectedValue = ((GenericReportParameter)e.Report.Parameters["EventRuleID"]).Value.ToString();

                List<int> listSelectedUsers = ((ArrayReportParameter)e.Report.Parameters["Users"]).ToList<int>();
                // An empty list leaves the per-user option off. This matches CollectReport, which
                // stores an empty list whenever that option is unchecked.
                if (listSelectedUsers.Count > 0)
                {
                    CheckBoxUserReport.Checked = true;
                    PlaceHolderUsers.Visible = true;

                    foreach (ListItem user in CheckBoxListUsers.Items)
                    {
                        user.Selected = listSelectedUsers.Contains(int.Parse(user.Value));
                    }
                }

                #endregion

                #region Get periodical paramter.

                PeroidicalParameter periodical = (PeroidicalParameter)e.Report.Parameters["Period"];
                if (periodical is DailyReportParameter)
                {
                    RadioButtonDaily.Checked = true;                                      
                }
                else if (periodical is WeeklyReportParameter)
                {
                    RadioButtonWeekly.Checked = true;
                }
                else if (periodical is MonthlyReportParameter)
                {
                    RadioButtonMonthly.Checked = true;
                }
                else if (periodical is CustomPeriodParameter)
                {
                    RadioButtonCustom.Checked = true;

                    // TodaysDate moves the visible month to the stored date. SelectedDate marks
                    // it. Both dates are converted to the locale's time zone and cut to the date.
                    CalendarFrom.TodaysDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)periodical).PeriodStart).Date;
                    CalendarFrom.SelectedDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)periodical).PeriodStart).Date;

                    CalendarTo.TodaysDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)periodical).PeriodEnd).Date;
                    CalendarTo.SelectedDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)periodical).PeriodEnd).Date;
                }

                // Set days in week

                if (periodical is DaysInWeekPeriodicalParameter)
                {
                    DaysInWeekPeriodicalParameter daysPeriodical = (DaysInWeekPeriodicalParameter)periodical;
                    foreach (ListItem item in ChekcBoxListDaysInWeek.Items)
                    {
                        // Each item holds one day flag, so it is checked exactly when that bit is
                        // set in the stored Days mask.
                        item.Selected = (int.Parse(item.Value) & (int)daysPeriodical.Days) != 0;
                    }
                }


                CheckBoxFullDay.Checked = periodical.IsFullDay;
                DropDownListTimeFilterFrom.Enabled = !periodical.IsFullDay;
                DropDownListTimeFilterTo.Enabled = !periodical.IsFullDay;
                // The hour works as an index because item i holds value i. A stored end of
                // 17:59:59.999 gives index 17, which the To list shows as 18:00.
                DropDownListTimeFilterFrom.SelectedIndex = periodical.TimeOfDayStart.Hours;
                DropDownListTimeFilterTo.SelectedIndex = periodical.TimeOfDayEnd.Hours;

                #endregion

            }
        }

        /// <summary>
        /// Reads the controls into the report's parameters. In Insert mode it first creates the
        /// StoredReport; in other modes it updates e.Report. Nothing is written if any check fails.
        /// </summary>
        protected void ReportCreateorControl_CollectReport(object sender, StoredReportControl.ReportEventArgs e)
        {
            if (e.Mode == StoredReportControl.ReportMode.Insert)
            {
                // Create new stored report instance.
                EventReportViewer report = new WelmeRel.Reports.Event.EventReportViewer();
                report.Load();
                e.Report = new StoredReport(e.Context.ApplicationID, report);
            }

            // Stays empty when the per-user option is off, and EventReportSource then reports all
            // users as ID 0.
            List<object> users = new List<object>();
            if (CheckBoxUserReport.Checked)
            {
                foreach (ListItem item in CheckBoxListUsers.Items)
                {
                    if (item.Selected)
                    {
                        users.Add(int.Parse(item.Value));
                    }
                }
            }

            int iRuleId = int.Parse(DropDownListEventRules.SelectedItem.Value);
            string strRuleName = DropDownListEventRules.SelectedItem.Text;

            string strReportName = TextBoxReportName.Text;

            #region Parse time spans

            PeroidicalParameter period = null;

            TimeSpan timeStart = new TimeSpan(0, 0, 0, 0, 0);
            // Full-day default: 00:00:00 to 23:59:59.999.
            TimeSpan timeEnd = new TimeSpan(0, 23, 59, 59, 999);

            if (!CheckBoxFullDay.Checked)
            {
                timeStart = new TimeSpan(int.Parse(DropDownListTimeFilterFrom.SelectedValue), 0, 0);
                // The end is the last millisecond of the chosen To hour. Value 17 gives
                // 17:59:59.999, which the To list labels 18:00. With From and To both 8, the span
                // is 08:00 to 08:59:59.999.
                timeEnd = new TimeSpan(0, int.Parse(DropDownListTimeFilterTo.SelectedValue), 59, 59, 999);
            }

            if (RadioButtonDaily.Checked)
            {
                period = new DailyReportParameter(timeStart, timeEnd);
            }
            else if (RadioButtonWeekly.Checked ||
                    RadioButtonMonthly.Checked ||
                    RadioButtonCustom.Checked)
            {
                // Parse days in week
                DaysInWeek days = 0;
                // Daily periods skip this step. With no day checked the mask stays 0, and that is
                // rejected below.
                foreach (ListItem item in ChekcBoxListDaysInWeek.Items)
                {
                    if (item.Selected)
                    {
                        days = days | (DaysInWeek)int.Parse(item.Value);
                    }
                }

                if (RadioButtonWeekly.Checked)
                {
                    period = new WeeklyReportParameter(timeStart, timeEnd, days);
                }
                else if (RadioButtonMonthly.Checked)
                {
                    period = new MonthlyReportParameter(timeStart, timeEnd, days);
                }
                else if (RadioButtonCustom.Checked)
                {
                    DateTime dateTimeFrom = CalendarFrom.SelectedDate;
                    // One day is added here and one millisecond taken off below, so the To day is
                    // included up to 23:59:59.999.
                    DateTime dateTimeTo = CalendarTo.SelectedDate.AddDays(1);
                    period = new CustomPeriodParameter(dateTimeFrom, dateTimeTo.AddMilliseconds(-1), timeStart, timeEnd, days, 0, WebContext.Locale.TimeZone);
                }
            }
            #endregion

            // Checks run in this order and only the first failure is reported. For example, From
            // 10 and To 9 give 10:00 and 09:59:59.999, which are rejected as an invalid time span.
            if (string.IsNullOrEmpty(strReportName))
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_NAME"];
                e.Cancel = true;
            }
            else if (users.Count <= 0 && CheckBoxUserReport.Checked)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_USERS_SELECTED"];
                e.Cancel = true;
            }
            else if (period == null)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_PERIOD"];
                e.Cancel = true;
            }
            else if (timeEnd <= timeStart)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_INVALID_TIMESPAN"];
                e.Cancel = true;
            }
            else if (period is DaysInWeekPeriodicalParameter && ((DaysInWeekPeriodicalParameter)period).Days == (DaysInWeek)0)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_WEEKDAYS"];
                e.Cancel = true;
            }
            else if (period is CustomPeriodParameter && (period.PeriodStart >= period.PeriodEnd || CalendarFrom.SelectedDate == DateTime.MinValue
                                                        || CalendarTo.SelectedDate == DateTime.MinValue))
            {
                // A custom range is also rejected when either calendar has no selection, which
                // leaves SelectedDate at DateTime.MinValue.
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_INVALID_TIMESPAN"];
                e.Cancel = true;
            }
            else
            {
                e.Report.Name = strReportName;
                // Boxed ints, read back with ToList<int> by BindReport and by EventReportSource.
                e.Report.Parameters["Users"] = new ArrayReportParameter(users.ToArray());
                e.Report.Parameters["EventRuleID"] = new GenericReportParameter(iRuleId);
                e.Report.Parameters["EventRuleName"] = new GenericReportParameter(strRuleName);
                // The report name is copied again so that EventReportSource can write it into the
                // XML head.
                e.Report.Parameters["StoredName"] = new GenericReportParameter(strReportName);
                e.Report.Parameters["Period"] = period;
            }
        }

        /// <summary>
        /// Exceptions from loading the report, reading its XML or the debug dump are logged and
        /// shown through OnReportingError, so they do not propagate.
        /// </summary>
        protected void ReportCreateorControl_RenderReport(object sender, StoredReportControl.ReportEventArgs e)
        {
            try
            {
                ReportViewer viewer = (ReportViewer)e.Report.LoadReport(e.Context);
                XPathNavigator nav = viewer.Source.XPathNavigator;

                ReportXml.TransformSource = Xslt;
                ReportXml.XPathNavigator = nav;

                // Debug
                if (Request.QueryString["xml"] != null && Request.QueryString["xml"] == "1")
                {
                    // With the query string xml=1, the XML is also saved as
                    // App_Data/event_report.xml, replacing any earlier copy. CreateDirectory does
                    // nothing if the folder already exists.
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(nav.InnerXml);
                    string strDataFolder = Server.MapPath("~/App_Data");
                    Directory.CreateDirectory(strDataFolder);
                    doc.Save(Path.Combine(strDataFolder, "event_report.xml"));
                }
            }
            catch (Exception ex)
            {
                string strMessage = string.Format( "Unable to load the Report. Message = {0}", ex.Message );
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error(strMessage);
                OnReportingError(strMessage, ex);
            }
        }

        /// <summary>
        /// Starting from the stored period and stepping back with Previous, this adds one item per
        /// period while PeriodStart is within the last 12 months of DateTime.Now. A stored period
        /// that starts earlier adds no items. Each item's value is the period's PeriodOffset. Daily
        /// periods show one date; other types show start and end.
        /// </summary>
        protected void ReportCreateorControl_FillDropDownListPeriodSkip(object sender, StoredReportControl.ReportEventArgs e)
        {
            DropDownList dpy = sender as DropDownList;
            PeroidicalParameter periodical = e.Report.Parameters["Period"] as PeroidicalParameter;

            if (dpy != null && periodical != null)
            {
                while (periodical.PeriodStart >= DateTime.Now.AddMonths(-12))
                {
                    string summaryText = string.Empty;
                    if (periodical is DailyReportParameter)
                    {
                        summaryText = e.Context.Locale.TimeZone.ToLocalTime(periodical.PeriodStart).ToShortDateString();
                    }
                    else
                    {
                        summaryText = e.Context.Locale.TimeZone.ToLocalTime(periodical.PeriodStart).ToShortDateString() + " - "
                            + e.Context.Locale.TimeZone.ToLocalTime(periodical.PeriodEnd).ToShortDateString();
                    }
                    dpy.Items.Add(new ListItem(summaryText, periodical.PeriodOffset.ToString()));
                    periodical = periodical.Previous();
                }
            }
        }

        protected void ReportCreateorControl_Next(object sender, StoredReportControl.ReportPagingEventArgs e)
        {
            // Next and Previous do the same thing: the Period parameter is replaced by AddPeriod
            // of the page index that the control supplies.
            PeroidicalParameter periodical = e.Report.Parameters["Period"] as PeroidicalParameter;
            if (periodical != null)
            {
                e.Report.Parameters["Period"] = periodical.AddPeriod(e.PageIndex); ;
            }
        }

        protected void ReportCreateorControl_Previous(object sender, StoredReportControl.ReportPagingEventArgs e)
        {
            PeroidicalParameter periodical = e.Report.Parameters["Period"] as PeroidicalParameter;
            if (periodical != null)
            {
                e.Report.Parameters["Period"] = periodical.AddPeriod(e.PageIndex); ;
            }
        }

        protected void CheckBoxUserReport_CheckedChanged(object sender, EventArgs e)
        {
            // Shows or hides the user list. CollectReport reads the selection only while this box
            // is checked.
            PlaceHolderUsers.Visible = CheckBoxUserReport.Checked;

        }

        protected void CheckBoxFullDay_CheckedChanged(object sender, EventArgs e)
        {
            // Disabled lists keep their selection. CollectReport ignores them while full day is
            // checked.
            DropDownListTimeFilterFrom.Enabled = !CheckBoxFullDay.Checked;
            DropDownListTimeFilterTo.Enabled = !CheckBoxFullDay.Checked;
        }

        protected List<EventExpressionEvaluator> EventExpressionEvaluatorSource
        {
            get
            {
                // Loaded once per page instance from the rules of the current application. It
                // feeds the rule drop-down.
                if (m_listEventExpressionEvaluatorSource == null)
                {
                    EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
                    m_listEventExpressionEvaluatorSource = new List<EventExpressionEvaluator>(reader.GetByApplication(WebContext.Application.ID));
                }

                return m_listEventExpressionEvaluatorSource;
            }
        }

        protected string Xslt
        {
            get
            {
                // Uses the English file unless a file named after the user's language exists.
                // MapPath resolves the relative name against the page's folder. Any exception
                // during the lookup is logged and the English file is kept.
                string strXslt = "SimpleEventReport.English.xslt"; // Default english        
                try
                {
                    // Try to find a report XSLT for the user's language.
                    string strReportXsltPath = "SimpleEventReport."  + PrivitixUserLocale.Lang.Name + ".xslt";
                    FileInfo xsltFileInfo = new FileInfo(Server.MapPath(strReportXsltPath));
                    if (xsltFileInfo.Exists)
                    {
                        strXslt = strReportXsltPath;

                    }
                }
                catch (Exception ex)
                {                    
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Could not load localized report XSLT. Error message = {0}", ex.Message);
                }

                return strXslt;
            }
        }

        #region Private methods

        protected override void OnReportingError(string strMessage, Exception ex)
        {
            // Shows the message in LabelError. ReportPageInit clears it on the next request.
            LabelError.Text = strMessage;
        }
        #endregion
    }
}
