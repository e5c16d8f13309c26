/*
 * Lets a user pick users, a reporting period (daily, weekly, monthly or custom), weekdays and an
 * hour window for a distance report, and turns those choices into stored-report parameters. The
 * StoredReportControl raises the events handled here. BindReport copies a saved report into the
 * controls, and CollectReport reads the controls back, validates them and writes the parameters.
 * RenderReport loads the report and transforms its XML with the XSLT chosen by ReportType and the
 * locale. Next, Previous and FillDropDownListPeriodSkip shift the period or list earlier periods.
 * BindReport relies on the list items that ReportPageInit adds, and errors are shown through
 * LabelError.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

using WelmeRel;
using WelmeRel.Online;
using WelmeRel.Online.Reporting;
using WelmeRel.Reports.DistanceReport;
using WelmeRel.Reports.Web;
using WelmeRel.Reports.Web.DistanceReport;

using Privitix.Web.UI;

namespace WelmeRel.Reports.Web.DistanceReport
{
    public class DistanceReport : ReportPage
    {
        /// <summary>
        /// Picked by ReportType from the "type" query value; it decides both the viewer class
        /// created in CollectReport and the XSLT file returned by Xslt.
        /// </summary>
        public enum DistanceReportType
        {
            Weekly,
            WeeklyDetails,
        }
        #region Control declarations
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected StoredReportControl StoredReportControl;
        protected CheckBoxList CheckBoxListUsers;
        protected RadioButton RadioButtonDaily;
        protected RadioButton RadioButtonWeekly;
        protected RadioButton RadioButtonMonthly;
        protected RadioButton RadioButtonCustom;
        protected CheckBoxList ChekcBoxListDaysInWeek;
        protected Calendar CalendarFrom;
        protected Calendar CalendarTo;
        protected DropDownList DropDownListTimeFilterFrom;
        protected DropDownList DropDownListTimeFilterTo;
        protected CheckBox CheckBoxFullDay;
        protected TextBox TextBoxName;
        protected Label LabelError;
        protected System.Web.UI.WebControls.Xml ReportXml;
        #endregion

        /// <summary>
        /// Static, so one logger is shared by all page instances; RenderReport and Xslt write to
        /// it.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reporting error.
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="ex">Exception.</param>
        protected override void OnReportingError(string strMessage, Exception ex)
        {
            // Only shows the message; the exception is not logged here, so callers such as
            // RenderReport log it themselves before calling this.
            LabelError.Text = strMessage;
        }

        /// <summary>
        /// Report initalization.
        /// </summary>
        protected override void ReportPageInit()
        {
            // Clear error text.
            if (LabelError != null)
                LabelError.Text = string.Empty;
            // Check for postback.
            if (!IsPostBack)
            {
                // In view mode none of the lists are filled, so the selection code in BindReport
                // finds no items to mark.
                if (StoredReportControl.Mode != StoredReportControl.ReportMode.View)
                {
                    // Add text to controls.
                    RadioButtonDaily.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_DAILY"];
                    RadioButtonWeekly.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_WEEKLY"];
                    RadioButtonMonthly.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_MONTHLY"];
                    RadioButtonCustom.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_PARAM_CUSTOM"];
                    // Item values come from the "id" field and are later read with int.Parse in
                    // BindReport and CollectReport, so every id must be integer text or those
                    // handlers throw.
                    CheckBoxListUsers.DataTextField = "name";
                    CheckBoxListUsers.DataValueField = "id";
                    CheckBoxListUsers.DataSource = UserSource;
                    CheckBoxListUsers.DataBind();
                    // Bind data to days in week.
                    ChekcBoxListDaysInWeek.Items.Clear();
                    // The combined members Weekend, Weekdays and All are skipped, so each
                    // remaining item stands for a single day and its value is that day's flag as
                    // an integer.
                    foreach (var day in Privitix.Collections.Enumerable.GetEnumeration<DaysInWeek>(DaysInWeek.All))
                    {
                        switch (day)
                        {
                            // For weekends, weeks etc. Just skip
                            // those lists items.
                            case DaysInWeek.Weekend:
                            case DaysInWeek.Weekdays:
                            case DaysInWeek.All:
                                break;
                            default:
                            {
                                // The resource key is "WEEKDAY_" followed by the day's enum name
                                // in upper case.
                                string strText = WebContext.Locale.Lang["GenericComponents"].Server["WEEKDAY_" + day.ToString().ToUpper()];
                                ListItem listItem = new ListItem(strText, ((int)day).ToString());
                                // A day starts checked when its bits overlap All, so each single
                                // day within All is selected on first load.
                                listItem.Selected = (((int)day & (int)DaysInWeek.All) != 0);
                                ChekcBoxListDaysInWeek.Items.Add(listItem);
                                
                            }
                            break;
                        }
                    }
                    // Create timespans for filter.
                    DateTime utcNow = DateTime.UtcNow;
                    // Both lists get 24 items whose value equals the index i, which lets
                    // BindReport use the hour directly as SelectedIndex. A From item shows the
                    // start of hour i and a To item shows the end of hour i, so value 8 in From
                    // and 16 in To is shown as 8:00 to 17:00.
                    for (int i = 0; i < 24; ++i)
                    {
                        DropDownListTimeFilterFrom.Items.Add(new ListItem((new DateTime(utcNow.Year, 1, 1, i, 0, 0)).ToShortTimeString(), i.ToString()));
                        // Midnight plus i+1 hours is used only for its time text; for i = 23 it
                        // rolls into the next day and shows midnight. The year is there only to
                        // build a valid date.
                        DropDownListTimeFilterTo.Items.Add(new ListItem((new DateTime(utcNow.Year, 1, 1, 0, 0, 0)).AddHours(i + 1).ToShortTimeString(), i.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Binding report on StoredReportControl.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        protected void StoredReportControl_BindReport(object sender, StoredReportControl.ReportEventArgs e)
        {
            // Runs only on first load, so a postback does not overwrite what the user has changed.
            if (!IsPostBack)
            {
                TextBoxName.Text = e.Report.Name;
                // Mark selected users.
                ArrayReportParameter users = (ArrayReportParameter)e.Report.Parameters["Users"];
                // Each user item is selected when its parsed id is in the stored array; users
                // missing from the list are ignored.
                List<int> userIds = users.ToList<int>();
                foreach (ListItem listItem in CheckBoxListUsers.Items)
                    listItem.Selected = userIds.Contains(int.Parse(listItem.Value));
                // Mark peridic report.
                PeroidicalParameter peroidicalParameter = (PeroidicalParameter)e.Report.Parameters["Period"];
                // Only the radio button matching the stored period type is checked; a period of
                // any other type leaves all four unchecked.
                if (peroidicalParameter is DailyReportParameter)
                    RadioButtonDaily.Checked = true;
                else if (peroidicalParameter is WeeklyReportParameter)
                    RadioButtonWeekly.Checked = true;
                else if (peroidicalParameter is MonthlyReportParameter)
                    RadioButtonMonthly.Checked = true;
                else if (peroidicalParameter is CustomPeriodParameter)
                {
                    RadioButtonCustom.Checked = true;
                    // The stored start and end are converted to the locale's time zone, and their
                    // date part sets both the visible month and the selection of each calendar.
                    CalendarFrom.TodaysDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)peroidicalParameter).PeriodStart).Date;
                    CalendarFrom.SelectedDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)peroidicalParameter).PeriodStart).Date;
                    CalendarTo.TodaysDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)peroidicalParameter).PeriodEnd).Date;
                    CalendarTo.SelectedDate = e.Context.Locale.TimeZone.ToLocalTime(((CustomPeriodParameter)peroidicalParameter).PeriodEnd).Date;
                }
                // Mark days in weeks.
                if (peroidicalParameter is DaysInWeekPeriodicalParameter)
                {
                    // Only weekly, monthly and custom periods carry weekdays; each day item is
                    // selected when its flag is present in the stored Days mask.
                    DaysInWeekPeriodicalParameter d = (DaysInWeekPeriodicalParameter)peroidicalParameter;
                    foreach (ListItem listItem in ChekcBoxListDaysInWeek.Items)
                        listItem.Selected = ((int.Parse(listItem.Value) & (int)d.Days) != 0);
                }
                // Mark full day.
                CheckBoxFullDay.Checked = peroidicalParameter.IsFullDay;
                DropDownListTimeFilterFrom.Enabled = !peroidicalParameter.IsFullDay;
                DropDownListTimeFilterTo.Enabled = !peroidicalParameter.IsFullDay;
                // This works because item index equals hour. A stored end of 16:59:59.999 has
                // Hours = 16, which selects the item shown as 17:00. The full-day end of
                // 23:59:59.999 selects index 23.
                DropDownListTimeFilterFrom.SelectedIndex = peroidicalParameter.TimeOfDayStart.Hours;
                DropDownListTimeFilterTo.SelectedIndex = peroidicalParameter.TimeOfDayEnd.Hours;
            }
        }

        /// <summary>
        /// Collecting report.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        protected void StoredReportControl_CollectReport(object sender, StoredReportControl.ReportEventArgs e)
        {
            // In insert mode a new StoredReport is built around a freshly loaded viewer of the
            // requested type. In other modes e.Report already holds the report and only its name
            // and parameters are replaced below.
            if (e.Mode == StoredReportControl.ReportMode.Insert)
            {
                // Report type.
                DistanceReportViewer d = null;
                if (ReportType == DistanceReportType.Weekly)
                    d = new DistanceReportViewerWeekly();
                else
                    d = new DistanceReportViewerWeeklyDetails();
                d.Load();
                e.Report = new StoredReport(e.Context.ApplicationID, d);
            }
            // Users.
            List<object> users = new List<object>();
            foreach (ListItem listItem in CheckBoxListUsers.Items)
                if (listItem.Selected)
                    users.Add(int.Parse(listItem.Value));
            // Timespans.
            PeroidicalParameter peroidicalParameter = null;
            // Full-day defaults cover the whole day, from 00:00:00.000 to 23:59:59.999.
            TimeSpan fromTimeOfDay = new TimeSpan(0, 0, 0, 0, 0);
            TimeSpan toTimeOfDay = new TimeSpan(0, 23, 59, 59, 999);
            if (!CheckBoxFullDay.Checked)
            {
                // From is the whole hour; To is the last millisecond of the selected hour. For
                // example, From "8" and To "16" give 08:00:00 to 16:59:59.999.
                fromTimeOfDay = new TimeSpan(int.Parse(DropDownListTimeFilterFrom.SelectedValue), 0, 0);
                toTimeOfDay = new TimeSpan(0, int.Parse(DropDownListTimeFilterTo.SelectedValue), 59, 59, 999);
            }
            // Create different parameters.
            if (RadioButtonDaily.Checked)
            {
                peroidicalParameter = new DailyReportParameter(fromTimeOfDay, toTimeOfDay);
            }
            else if (RadioButtonWeekly.Checked || RadioButtonMonthly.Checked || RadioButtonCustom.Checked)
            {
                // DaysInWeek in parameter.
                DaysInWeek daysInWeek = 0;
                foreach (ListItem listItem in ChekcBoxListDaysInWeek.Items)
                    if (listItem.Selected)
                        daysInWeek |= (DaysInWeek)int.Parse(listItem.Value);
                // Create special report param.
                if (RadioButtonWeekly.Checked)
                    peroidicalParameter = new WeeklyReportParameter(fromTimeOfDay, toTimeOfDay, daysInWeek);
                else if (RadioButtonMonthly.Checked)
                    peroidicalParameter = new MonthlyReportParameter(fromTimeOfDay, toTimeOfDay, daysInWeek);
                else if (RadioButtonCustom.Checked)
                    peroidicalParameter = new CustomPeriodParameter(CalendarFrom.SelectedDate, CalendarTo.SelectedDate.AddDays(1).AddMilliseconds(-1), fromTimeOfDay, toTimeOfDay, daysInWeek, 0, WebContext.Locale.TimeZone);
            }
            // Validate.
            if (string.IsNullOrEmpty(TextBoxName.Text))
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_NAME"];
                e.Cancel = true;
            }
            else if (users.Count <= 0)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_USERS_SELECTED"];
                e.Cancel = true;
            }
            else if (peroidicalParameter == null)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_PERIOD"];
                e.Cancel = true;
            }
            else if (toTimeOfDay <= fromTimeOfDay)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_INVALID_TIMESPAN"];
                e.Cancel = true;
            }
            else if (peroidicalParameter is DaysInWeekPeriodicalParameter && ((DaysInWeekPeriodicalParameter)peroidicalParameter).Days == 0)
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_NO_WEEKDAYS"];
                e.Cancel = true;
            }
            else if (peroidicalParameter is CustomPeriodParameter && (peroidicalParameter.PeriodStart >= peroidicalParameter.PeriodEnd || CalendarFrom.SelectedDate == DateTime.MinValue || CalendarTo.SelectedDate == DateTime.MinValue))
            {
                LabelError.Text = WebContext.Locale.Lang["Reports"].Server["REPORT_ERROR_INVALID_TIMESPAN"];
                e.Cancel = true;
            }
            else
            {
                // Assign all.
                e.Report.Name = TextBoxName.Text;
                // Users are stored as boxed ints, which BindReport reads back with ToList<int>;
                // the name is also stored separately as the "StoredName" parameter.
                e.Report.Parameters["Users"] = new ArrayReportParameter(users.ToArray());
                e.Report.Parameters["Period"] = peroidicalParameter;
                e.Report.Parameters["StoredName"] = new GenericReportParameter(TextBoxName.Text);
            }
        }

        /// <summary>
        /// User rendering.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        protected void StoredReportControl_RenderReport(object sender, StoredReportControl.ReportEventArgs e)
        {
            // Any failure while loading or transforming is logged with its stack and shown through
            // OnReportingError instead of propagating out of the event.
            try
            {
                m_nlog.Trace("Enter");
                var reportViewer = (ReportViewer)e.Report.LoadReport(e.Context);
                var xpathNavigator = reportViewer.Source.XPathNavigator;
                // The XML control transforms the report's XPath source with the XSLT file name
                // from Xslt, so the XML is rendered as the page output.
                ReportXml.TransformSource = Xslt;
                ReportXml.XPathNavigator = xpathNavigator;
                // With query value xml=1 the raw report XML is also saved to
                // App_Data/distance_report.xml, replacing any earlier file. CreateDirectory does
                // nothing when the folder already exists.
                if (Request.QueryString["xml"] != null && Request.QueryString["xml"] == "1")
                {
                    System.Xml.XmlDocument xmlReport = new System.Xml.XmlDocument();
                    xmlReport.LoadXml(xpathNavigator.InnerXml);
                    var dataFolder = Server.MapPath("~/App_Data/");
                    System.IO.Directory.CreateDirectory(dataFolder);
                    xmlReport.Save(System.IO.Path.Combine(dataFolder, "distance_report.xml"));
                }
                m_nlog.Trace("Exit");
            }
            catch (Exception exception)
            {
                var errorText = string.Format("Unable to load the Report. Message = {0}", exception.Message);
                m_nlog.ErrorException(exception.GetType().FullName, exception);
                m_nlog.Error(errorText);
                m_nlog.Error("Stack: {0}", exception.StackTrace);
                OnReportingError(errorText, exception);
            }
        }

        /// <summary>
        /// Week ahead
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        protected void StoredReportControl_Next(object sender, StoredReportControl.ReportPagingEventArgs e)
        {
            // Next and Previous have the same body: both pass e.PageIndex to AddPeriod, so the
            // direction and size of the shift come from the index, not from which handler ran. A
            // missing or non-periodical "Period" parameter is left unchanged.
            PeroidicalParameter parameter = e.Report.Parameters["Period"] as PeroidicalParameter;
            if (parameter != null)
            {
                e.Report.Parameters["Period"] = parameter.AddPeriod(e.PageIndex);
            }
        }

        /// <summary>
        /// Week back
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        protected void StoredReportControl_Previous(object sender, StoredReportControl.ReportPagingEventArgs e)
        {
            PeroidicalParameter parameter = e.Report.Parameters["Period"] as PeroidicalParameter;
            if (parameter != null)
            {
                e.Report.Parameters["Period"] = parameter.AddPeriod(e.PageIndex);
            }
        }

        /// <summary>
        /// Fill dropdown list with peroidical parameters.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        protected void StoredReportControl_FillDropDownListPeriodSkip(object sender, StoredReportControl.ReportEventArgs e)
        {
            // Only fills the list when the sender is a DropDownList and the report has a
            // periodical "Period" parameter; otherwise nothing is added.
            DropDownList dropDownList = sender as DropDownList;          
            // Get report parameter to base the offset from.
            PeroidicalParameter parameter = e.Report.Parameters["Period"] as PeroidicalParameter;
            if (dropDownList != null && parameter != null)
            {
                // Go back until a given amount of months.
                while (parameter.PeriodStart >= DateTime.Now.AddMonths(-12))
                {
                    string text = string.Empty;
                    // Daily periods are labelled with a single local date and all others with a
                    // "start - end" range. Each item's value is the period's PeriodOffset.
                    if (parameter is DailyReportParameter)
                    {
                        text = e.Context.Locale.TimeZone.ToLocalTime(parameter.PeriodStart).ToShortDateString();
                    }
                    else
                    {
                        text = e.Context.Locale.TimeZone.ToLocalTime(parameter.PeriodStart).ToShortDateString() + " - " + e.Context.Locale.TimeZone.ToLocalTime(parameter.PeriodEnd).ToShortDateString();
                    }
                    dropDownList.Items.Add(new ListItem(text, parameter.PeriodOffset.ToString()));
                    // Go back one period.
                    parameter = parameter.Previous();
                }
            }
        }

        /// <summary>
        /// Full day checked changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        protected void CheckBoxFullDay_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the hour lists in step with the checkbox, following the same rule BindReport
            // applies when it loads a saved report.
            DropDownListTimeFilterFrom.Enabled = !CheckBoxFullDay.Checked;
            DropDownListTimeFilterTo.Enabled = !CheckBoxFullDay.Checked;
        }

        /// <summary>
        /// Report type.
        /// </summary>
        protected virtual DistanceReportType ReportType
        {
            get
            {
                // Only the exact value "weekly" selects Weekly; any other value, or no "type" at
                // all, gives WeeklyDetails.
                return Request.QueryString["type"] == "weekly" ? DistanceReportType.Weekly : DistanceReportType.WeeklyDetails;
            }
        }

        /// <summary>
        /// Get Xslt, used on this report.
        /// </summary>
        protected virtual string Xslt
        {
            get 
            {
                // The English file is the default. A localized name is built as the base name plus
                // "." plus the language name plus ".xslt", so a language named X gives
                // "Weekly.X.xslt". That file is used only if it exists under the page-relative
                // path.
                var strXslt = ReportType == DistanceReportType.Weekly ?  "Weekly.English.xslt" : "WeeklyDetails.English.xslt";
                try
                {
                    // construct the name of the localized version of the XSLT file 
                    // based on the language set in the current culture and 
                    // see if the file exists
                    var strLocalizedXslt = ReportType == DistanceReportType.Weekly ? "Weekly" : "WeeklyDetails";
                    strLocalizedXslt = strLocalizedXslt + "." + WebContext.Locale.Lang.Name + ".xslt";
                    if (System.IO.File.Exists(Server.MapPath(strLocalizedXslt)))
                    {
                        strXslt = strLocalizedXslt;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while probing for the localized file is logged, and the English
                    // default is still returned.
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Could not load localized report XSLT. Error message = {0}", ex.Message);
                }
                return strXslt;
            }
        }
    }
}
