/*
 * Builds the schedule form for a report and reads the user's choices back. The form covers trigger
 * kind, day of month or week and day masks, time, recipients, output format, file-name template
 * and whether blank reports are sent. InitControl fills every list from the report's stored
 * schedule, or leaves them unselected when the report is null, and must run before the Collect
 * methods read the selections back. Those methods turn the selections into a trigger, subscriber
 * IDs and a renderer. The delivery mode lives in ViewState so it survives postbacks, and the
 * trigger radio list picks which input rows are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;
using WelmeRel.Reporting.v3;
using Privitix.Scheduling.Triggers;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using WelmeRel.Reporting.v3.Rendering;
using Privitix.Collections;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	public partial class EmailSchedulingControl : Privitix.Web.UI.UserControlBase
	{
		/// <summary>
		/// Values of the two RadioListTriggerType items; CollectTrigger and SetControlVisibility
		/// compare SelectedValue against them.
		/// </summary>
		private const string CALENDAR_TRIGGER = "CALENDAR_TRIGGER";
		private const string MONTHLY_TRIGGER = "MONTHLY_TRIGGER";
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Each Bind call appends items to its list, so calling this twice on the same control
		/// instance duplicates every entry.
		/// </summary>
		public void InitControl(Report report)
		{
			BindPeriod(report);
			BindSubscribers(report);
			BindRenderers(report);

			if(report != null)
			{
				SetDeliveryMode(report.DeliveryTransport);

				// The template box is filled only when the stored name differs from
				// ReportWriter.DefaultReportFileName, so the default name shows as an empty box.
				if(!String.IsNullOrEmpty(report.FileName) && report.FileName != ReportWriter.DefaultReportFileName)
				{
					TextBoxFileNameTemplate.Text = report.FileName;
				}

				// A checked "No" means blank reports are skipped; PopulateProperties writes the
				// same flag back to the writer.
				rdSendBlankNo.Checked = report.IgnoreSendingBlank;
			}

			rdSendBlankYes.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Yes"];
			rdSendBlankNo.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["No"];
		}

		public void SetDeliveryMode(ReportDeliveryTransport transportMode)
		{
			this.DeliveryMode = transportMode;
			this.PlaceHolderFileNameTemplate.Visible = transportMode == ReportDeliveryTransport.FileSave;
		}

		public ReportDeliveryTransport DeliveryMode
		{
			get
			{
				// If ViewState holds no entry the mode is Email; the enum is stored as an int and
				// cast back.
				return (ReportDeliveryTransport)(this.ViewState["DeliveryTransport"] == null ? (int)ReportDeliveryTransport.Email : Convert.ToInt32(this.ViewState["DeliveryTransport"]));
			}

			private set
			{
				this.ViewState["DeliveryTransport"] = (int)value;
			}
		}

		/// <summary>
		/// Changes only the panel's visibility, not DeliveryMode, so PopulateProperties still
		/// ignores the template text unless the mode is FileSave.
		/// </summary>
		public void ToggleAdvanced(bool bVisible)
		{
			this.PlaceHolderFileNameTemplate.Visible = bVisible;
		}

		protected void RadioListTriggerType_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetControlVisibility();
		}

		/// <summary>
		/// Rows are hidden with the CSS display style instead of Visible, so all three rows are
		/// still rendered to the page.
		/// </summary>
		protected void SetControlVisibility()
		{
			if(this.RadioListTriggerType.SelectedValue == CALENDAR_TRIGGER)
			{
				RowDayOfMonth.Style.Add("display", "none");
				RowWeek.Style.Add("display", "table-row");
				RowDay.Style.Add("display", "table-row");
			}
			else
			{
				RowDayOfMonth.Style.Add("display", "table-row");
				RowWeek.Style.Add("display", "none");
				RowDay.Style.Add("display", "none");
			}
		}

		public IScheduleTrigger CollectTrigger()
		{
			// Any value other than CALENDAR_TRIGGER, including no selection, leads to a monthly
			// trigger.
			return this.RadioListTriggerType.SelectedValue == CALENDAR_TRIGGER ? this.CollectCalendarTrigger() : this.CollectMonthlyTrigger();
		}


		private IScheduleTrigger CollectMonthlyTrigger()
		{
			int iDay = 0;
			// If several items report Selected, the last parsed one wins; a result of zero or less
			// throws below.
			foreach(ListItem l in DropDownListDayOfMonth.Items)
			{
				if(l.Selected)
				{
					if(!Int32.TryParse(l.Value, out iDay))
					{
                        m_nlog.Error("Failed to day of month weeks: {0}", l.Value);
					}
				}
			}
			if (iDay <= 0) throw new InvalidOperationException("No days selected");
			TimeSpan time = CollectTime();
			// With "15" selected and a time of 14:30 this yields MonthlyTrigger(15, 14, 30, 0,
			// zone), using the session locale's time zone.
			return new MonthlyTrigger(iDay, time.Hours, time.Minutes, time.Seconds, Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
		}

		private IScheduleTrigger CollectCalendarTrigger()
		{
			int iWeeks = 0;
			// Selected item values are ORed into one WeekInMonth mask; for example two items with
			// values 1 and 4 give 5.
			foreach(ListItem l in CheckBoxListWeek.Items)
			{
				if(l.Selected)
				{
					int iValue;
					if(!Int32.TryParse(l.Value, out iValue))
					{
                        m_nlog.Error("Failed to parse weeks: {0}", l.Value);
					}
					iWeeks |= iValue;
				}
			}

			int iDays = 0;
			// Same OR scheme for the day checkboxes, producing a DaysInWeek mask.
			foreach(ListItem l in CheckBoxListDay.Items)
			{
				if(l.Selected)
				{
					int iValue;
					if(!Int32.TryParse(l.Value, out iValue))
					{
                        m_nlog.Error("Failed to parse days: {0}", l.Value);
					}
					iDays |= iValue;
				}
			}
			TimeSpan time = CollectTime();
			// These checks run after CollectTime, so time parse errors are logged even when the
			// call then throws.
			if(iDays <= 0)
			{
				throw new Exception("No days selected");
			}
			if(iWeeks <= 0)
			{
				throw new Exception("No weeks selected");
			}
			return new CalendarTrigger((CalendarTrigger.WeekInMonth)iWeeks, (CalendarTrigger.DaysInWeek)iDays, time.Hours, time.Minutes, time.Seconds, Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
		}

		/// <summary>
		/// Adds the hour and minute selections; "14" and "30" give 14:30:00. Seconds stay zero
		/// because both lists hold whole numbers.
		/// </summary>
		private TimeSpan CollectTime()
		{
			double hour;
			if(!Double.TryParse(DropDownListTime.SelectedValue, out hour))
			{
                m_nlog.Error("Failed to parse hours: {0}", DropDownListTime.SelectedValue);
			}
			TimeSpan time = TimeSpan.FromHours(hour);
			double min;
			if(!Double.TryParse(DropDownListMinutes.SelectedValue, out min))
			{
                m_nlog.Error("Failed to parse minutes: {0}", DropDownListMinutes.SelectedValue);
			}
			time = time.Add(TimeSpan.FromMinutes(min));
			return time;
		}

		/// <summary>
		/// Lazy iterator: items are parsed only when the caller enumerates, and unparsable values
		/// are logged and skipped.
		/// </summary>
		public IEnumerable<int> CollectSubscribers()
		{
			foreach(ListItem li in CheckBoxListRecipients.Items)
			{
				if(li.Selected)
				{
					int iValue;
					if(!Int32.TryParse(li.Value, out iValue))
					{
                        m_nlog.Error("Failed to parse {0}", li.Value);
						continue;
					}
					yield return iValue;
				}
			}
		}
		/// <summary>
		/// The file name is set only in FileSave mode with non-empty text; otherwise it is cleared
		/// to null.
		/// </summary>
		public void PopulateProperties(ReportWriter rw)
		{
			if(DeliveryMode == ReportDeliveryTransport.FileSave && !String.IsNullOrEmpty(TextBoxFileNameTemplate.Text))
			{
				rw.FileName = TextBoxFileNameTemplate.Text;
			}
			else
			{
				rw.FileName = null;
			}

			rw.IgnoreSendingBlank = rdSendBlankNo.Checked;
		}

		public IReportRenderer CollectRenderer()
		{
			int iRendererID = Convert.ToInt32(this.DoprDownListOutput.SelectedValue);
			// Searches every renderer from ReportRendererReader, not only those offered in
			// BindRenderers.
			return new ReportRendererReader().GetAll().FindIf(r => r.ID == iRendererID);
		}

		protected void BindTriggerType(IScheduleTrigger trigger)
		{
			ListItem li = ( new ListItem( Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Weeks and days"], CALENDAR_TRIGGER ) );
			// A null trigger selects the calendar option, so new reports start in the
			// weeks-and-days layout.
			li.Selected = ( trigger == null || trigger is CalendarTrigger );
			RadioListTriggerType.Items.Add( li );

			li = ( new ListItem( Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Day of month"], MONTHLY_TRIGGER ) );
			li.Selected = ( trigger is MonthlyTrigger );
			RadioListTriggerType.Items.Add( li );


			// Shows the rows that match the option selected above.
			SetControlVisibility();
		}

		protected void BindPeriod(Report report)
		{
			IScheduleTrigger trigger = null;
			if(report != null)
			{
				// Value of the schedule pair holds the trigger; BindRenderers reads its Key for
				// parameters.
				trigger = ReportWriter.GetScheduleInfo(report.ID).Value;
			}

			BindTriggerType(trigger);
			BindDayOfMonth(trigger);
			BindWeekAndDay(trigger);
			BindTime(trigger);

			// For cultures whose week starts on Monday the first day checkbox moves to the end;
			// this must follow BindWeekAndDay so the items exist.
			if(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday)
			{
				ListItem li = CheckBoxListDay.Items[0];
				CheckBoxListDay.Items.RemoveAt(0);
				CheckBoxListDay.Items.Add(li);
			}
		}

		private void BindDayOfMonth(IScheduleTrigger st)
		{
			MonthlyTrigger mt = st as MonthlyTrigger;
			for (int i = 1; i <= 31; i++)
			{
				ListItem li = new ListItem(i.ToString(), i.ToString());
				// Days 1 to 31 are always offered; one is preselected only when the stored trigger
				// is monthly.
				li.Selected = mt != null && mt.DayOfMonth == i;
				this.DropDownListDayOfMonth.Items.Add(li);
			}
		}

		private void BindWeekAndDay(IScheduleTrigger st)
		{
			CalendarTrigger ct = st as CalendarTrigger;
			// Items are labelled by the localized text for each enum name and valued by the enum's
			// int; the combined Every value is skipped.
			foreach(CalendarTrigger.WeekInMonth week in Privitix.Collections.Enumerable.GetEnumeration(CalendarTrigger.WeekInMonth.Every))
			{
				//No need to print out "All"
				if(week == CalendarTrigger.WeekInMonth.Every)
				{
					continue;
				}
				string strText = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[week.ToString()];
				string strValue = ((int)week).ToString();
				ListItem li = new ListItem(strText, strValue);
				if(ct != null)
				{
					// An item is checked when its flag shares a bit with the stored mask; for
					// example mask 5 checks items valued 1 and 4.
					li.Selected = ((((int)ct.Weeks) & ((int)week)) > 0);
				}
				CheckBoxListWeek.Items.Add(li);
			}
			foreach(CalendarTrigger.DaysInWeek day in Privitix.Collections.Enumerable.GetEnumeration(CalendarTrigger.DaysInWeek.All))
			{
				//No need to print out "Weekend" or "All", these are single items in a listbox
				if(day == CalendarTrigger.DaysInWeek.Weekend || day == CalendarTrigger.DaysInWeek.All || day == CalendarTrigger.DaysInWeek.Weekdays)
				{
					continue;
				}
				string strText = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[day.ToString()];
				string strValue = ((int)day).ToString();
				ListItem li = new ListItem(strText, strValue);
				if(ct != null)
				{
					li.Selected = ((((int)ct.Days) & ((int)day)) > 0);
				}
				CheckBoxListDay.Items.Add(li);
			}
		}

		private void BindTime(IScheduleTrigger st)
		{
			CalendarTrigger ct = st as CalendarTrigger;
			MonthlyTrigger mt = st as MonthlyTrigger;

			int? hr = null;
			int? min = null;

			if(ct != null)
			{
				hr = ct.Hours;
				min = ct.Minutes;
			}
			else if(mt != null)
			{
				hr = mt.Hour;
				min = mt.Minute;
			}

			for(int i = 0; i < 24; i++)
			{
				// Labels are zero-padded, such as "07", while values stay plain ints that
				// CollectTime parses.
				ListItem li = new ListItem(String.Format("{0:d2}", i), i.ToString());
				li.Selected = hr.HasValue && hr.Value == i;
				this.DropDownListTime.Items.Add(li);
			}
			for(int j = 0; j < 60; j++)
			{
				ListItem li = new ListItem(String.Format("{0:d2}", j), j.ToString());
				li.Selected = min.HasValue && min.Value == j;
				this.DropDownListMinutes.Items.Add(li);
			}
		}

		protected void BindSubscribers(Report report)
		{
			UserTagReader utr = new UserTagReader();
			// Report recipient IDs decide which tags start checked; a null report leaves all
			// unchecked.
			List<int> liSubscribers = report != null ? new List<int>(report.GetRecipients()) : new List<int>();

			foreach(UserTag t in utr.GetByApplication(WebContext.Application.ID))
			{
				ListItem li = new ListItem(t.Name, t.ID.ToString());
				li.Selected = liSubscribers.Contains(t.ID);
				this.CheckBoxListRecipients.Items.Add(li);
			}
		}

		protected void BindRenderers(Report report)
		{
			int iCurRenderer = 0;
			if(report != null)
			{
				var schedule = ReportWriter.GetScheduleInfo(report.ID);
				// Key holds the schedule's parameters; without a RendererID parameter iCurRenderer
				// stays 0.
				if(schedule.Key != null)
				{
					GenericParameter gp = schedule.Key.GetParameter("RendererID") as GenericParameter;
					if(gp != null)
					{
						iCurRenderer = System.Convert.ToInt32(gp.Value);
					}
				}
			}

			ReportRendererReader rrr = new ReportRendererReader();
			foreach(ReportRenderer r in rrr.GetAll())
			{
				// Only renderers the session user holds the "_UseFormat" privilege for are
				// offered.
				if(Privitix.Directory.Session.CurrentSession.CheckApplicationPrivilege("_UseFormat", r.ID))
				{
					ListItem li = new ListItem(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[r.Name], r.ID.ToString());
					li.Selected = r.ID == iCurRenderer;
					this.DoprDownListOutput.Items.Add(li);
				}
			}
		}
	}
}
