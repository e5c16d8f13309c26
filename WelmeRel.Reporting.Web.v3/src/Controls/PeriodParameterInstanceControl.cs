/*
 * Lets a user pick a reporting period for a report parameter: a kind (daily, weekly, monthly or
 * custom) from one drop-down and then either a period offset from a second list or, for the custom
 * kind, a start and end held in twelve hidden fields. InitControl must run first; it keeps the
 * parameter wrapper, name and report context in ViewState so they survive postbacks, and Render
 * then fills the lists once. BindPeriodValues rebuilds the second list whenever the kind changes,
 * a value is set or the control first renders. GetValue reads the choice back into an object
 * array, which the SetValue overloads and the kind handler pass on through ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Directory;
using WelmeRel.Reporting.v3;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Reporting.Web.v3.Controls;
using WelmeRel.Online;
using WelmeRel.Online.Reporting;
using NLog;

namespace WelmeRel.Reporting.Web.v3.Controls 
{
    public class PeriodParameterInstanceControl : Privitix.Web.UI.UserControlBase, IReportSqlParameterInstanceControl
    {
      protected MultiView MultiViewParameterDisplayMode;
      protected View ViewSelect;
      protected Label LabelName;
      protected Label LabelFriendlyName;
      protected DropDownList DropDownListParamValues;
      protected DropDownList DropDownListPeriodValues;
      protected PlaceHolder PlaceHolderCustom;
      /// <summary>
      /// Start and end of a custom period, one date part per field; BindPeriodValues and the paging
      /// handler write them and GetValue reads them back as UTC parts, and as hidden fields they
      /// post back with the form.
      /// </summary>
      protected HiddenField HiddenFieldStartUTCYear;
      protected HiddenField HiddenFieldStartUTCMonth;
      protected HiddenField HiddenFieldStartUTCDate;
      protected HiddenField HiddenFieldStartUTCHours;
      protected HiddenField HiddenFieldStartUTCMinutes;
      protected HiddenField HiddenFieldStartUTCSeconds;
      protected HiddenField HiddenFieldEndUTCYear;
      protected HiddenField HiddenFieldEndUTCMonth;
      protected HiddenField HiddenFieldEndUTCDate;
      protected HiddenField HiddenFieldEndUTCHours;
      protected HiddenField HiddenFieldEndUTCMinutes;
      protected HiddenField HiddenFieldEndUTCSeconds;
      /// <summary>
      /// ButtonPeriodPaging_Click tells these two apart by comparing its sender with
      /// ButtonPeriodNext; any other sender steps back.
      /// </summary>
      protected Button ButtonPeriodPrev;
      protected Button ButtonPeriodNext;
      protected CheckBox CheckBoxVisibility;
      protected PlaceHolder PlaceHolderEdit;
      protected Button ButtonEdit;
      protected Button ButtonDelete;
      protected View ViewEdit;
      protected TextBox TextBoxParamName;

      public event ReportParameterInstanceEventHandler ValueChanged;
      public event EventHandler Deleting;
      public event EventHandler Editing;
      /// <summary>
      /// Starts with an empty delegate so the catch blocks below can raise it without a null check
      /// when nobody has subscribed.
      /// </summary>
      public event EventHandler<ErrorEventArgs> ControlError = delegate { };
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Hosting selector; when set, Render copies its ShowVariables and ShowLables flags onto the
      /// two labels. It is a plain field, not ViewState, so it is empty again on each new request
      /// until set.
      /// </summary>
      private ReportParameterSelectorControl m_Parent = null;

      protected override void Page_Load(object sender, EventArgs e)
      {
      }

      #region IReportParameterInstanceControl Members

      public void SetParentControl(ReportParameterSelectorControl parentControl)
      {
        ParentControl = parentControl;
      }

      public string GetName()
      {
        return Name;
      }

      public void SetAutoPostback(bool bAutoPostback)
      {
        DropDownListParamValues.AutoPostBack = bAutoPostback;
      }

      public void SetEnableEdit(bool bEnableEdit)
      {
        PlaceHolderEdit.Visible = bEnableEdit;
      }

      public bool GetIsInitiated()
      {
        return Initiated;
      }

      /// <summary>
      /// Returns a new PeriodReportSqlParameter; nothing the user picked in this control is copied
      /// into it.
      /// </summary>
      public ReportSqlParameter ToReportSqlParameter()
      {
        return new PeriodReportSqlParameter();
      }

      /// <summary>
      /// Select shows the picker view; Edit shows the name editor, filling the text box from the
      /// stored parameter and disabling it when the parameter already has a name. Any other mode
      /// leaves the active view unchanged.
      /// </summary>
      public void SetDisplayMode(ParameterDisplayMode mode)
      {
        if (mode == ParameterDisplayMode.Select)
        {
          MultiViewParameterDisplayMode.SetActiveView(ViewSelect);
        }
        else if (mode == ParameterDisplayMode.Edit)
        {
          if (Param != null)
          { 
            ReportSqlParameter repr = Param.ToParam();
            if(repr != null)
            {
              if (repr.Name != null)
              {
                TextBoxParamName.Enabled = false;
              }
              TextBoxParamName.Text = repr.Name;
            }
          }
          MultiViewParameterDisplayMode.SetActiveView(ViewEdit);
        }
      }

      /// <summary>
      /// Must run before Render, GetValue or SetValue, which all read Param. A null argument throws
      /// ArgumentNullException and any type other than PeriodReportSqlParameter throws
      /// ArgumentException, so nothing is stored for rejected input.
      /// </summary>
      public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
      {
        if (param == null)
        {
          throw new ArgumentNullException("param", "param is null.");
        }

        if (!(param is PeriodReportSqlParameter))
        {
          string strMsg = string.Format("PeriodParameterInstanceControl expects type {0} but got parameter of type {1}.",
                                        typeof(PeriodReportSqlParameter).Name, param.GetType().Name);
          throw new ArgumentException(strMsg, "param");
        }
        ReportDefinitionContext = context;

        // These setters write to ViewState, so later postbacks get the wrapper, name and context
        // back without calling InitControl again.
        Param = new ParamRepr(param);
        Name = param.Name;       
      }

      /// <summary>
      /// The body runs only while Initiated is false, so on later postbacks the lists keep their
      /// posted state instead of being rebuilt; Initiated is set only at the end.
      /// </summary>
      public void Render()
      {
        if (!Initiated)
        {
          CheckBoxVisibility.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hide"];

          ReportSqlParameter param = Param.ToParam();
          if(param == null)
          {
            m_nlog.Error("param was null");
          }

          LabelName.Text = "[PeriodStart] [PeriodEnd]";
          // The friendly name comes from the session's language table for this report definition,
          // while the kind names below use the shared Reporting table.
          LabelFriendlyName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang[this.ReportDefinitionContext.ReportDefinitionName].Server[param.FriendlyName];
          
          if (ParentControl != null)
          {
            LabelName.Visible = ParentControl.ShowVariables;
            LabelFriendlyName.Visible = ParentControl.ShowLables;
          }

          ParameterValues paramValues = new ParameterValues();
          // The kinds come from the parameter itself for the context's scope; each item's value is
          // the kind as a string, which BindPeriodValues compares with Daily, Weekly, Monthly and
          // Custom and GetValue parses as a PeriodKind.
          List<GenericParameterValue> values = new List<GenericParameterValue>(param.GetValues(paramValues, ReportDefinitionContext.ScopeID));
          DropDownListParamValues.Items.Clear();
          foreach (GenericParameterValue paramValue in values)
          {
            DropDownListParamValues.Items.Add(new ListItem(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[paramValue.Name],
              Convert.ToString(paramValue.Value)));
          }

          // With -1 and no parameter, BindPeriodValues works on the first kind in the list,
          // because a DropDownList reports its first item as selected when none is marked, and
          // pre-selects offset -1.
          BindPeriodValues(-1, null);
          Initiated = true;
        }
      }

      /// <summary>
      /// Rebuilds the offset list or the custom fields for the kind selected in
      /// DropDownListParamValues. Daily, Weekly and Monthly start from a fresh parameter shifted to
      /// the session time zone and ignore param; Custom uses param, or a new CustomPeriodParameter2
      /// when param is null. iOffset is the offset to pre-select and also keeps the loop going
      /// until the list reaches past it.
      /// </summary>
      protected void BindPeriodValues(int iOffset, PeroidicalParameter param)
      {
        PeroidicalParameter periodParam = null;

        if (DropDownListParamValues.SelectedItem.Value == "Daily")
        {
          periodParam = (new DailyReportParameter()).ShiftTimeZone(Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
        }
        else if (DropDownListParamValues.SelectedItem.Value == "Weekly")
        {
          periodParam = (new WeeklyReportParameter()).ShiftTimeZone(Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
        }
        else if (DropDownListParamValues.SelectedItem.Value == "Monthly")
        {
          periodParam = (new MonthlyReportParameter()).ShiftTimeZone(Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
        }
        else if (DropDownListParamValues.SelectedItem.Value == "Custom")
        {
          periodParam = param;
          if (param == null)
          {
            periodParam = new CustomPeriodParameter2();
          }
        }
        DropDownListPeriodValues.Items.Clear();

        // Custom hides the offset list and shows the custom placeholder; the period is shifted to
        // the session time zone and its date parts go into the hidden fields.
        if (periodParam is CustomPeriodParameter2)
        {
          periodParam = periodParam.ShiftTimeZone(Privitix.Directory.Session.CurrentSession.Locale.TimeZone);
          DropDownListPeriodValues.Visible = false;
          PlaceHolderCustom.Visible = true;

          HiddenFieldStartUTCYear.Value = periodParam.PeriodStart.Year.ToString();
          HiddenFieldStartUTCMonth.Value = periodParam.PeriodStart.Month.ToString();
          HiddenFieldStartUTCDate.Value = periodParam.PeriodStart.Day.ToString();
          HiddenFieldStartUTCHours.Value = periodParam.PeriodStart.Hour.ToString();
          HiddenFieldStartUTCMinutes.Value = periodParam.PeriodStart.Minute.ToString();
          HiddenFieldStartUTCSeconds.Value = periodParam.PeriodStart.Second.ToString();

          HiddenFieldEndUTCYear.Value = periodParam.PeriodEnd.Year.ToString();
          HiddenFieldEndUTCMonth.Value = periodParam.PeriodEnd.Month.ToString();
          HiddenFieldEndUTCDate.Value = periodParam.PeriodEnd.Day.ToString();
          HiddenFieldEndUTCHours.Value = periodParam.PeriodEnd.Hour.ToString();
          HiddenFieldEndUTCMinutes.Value = periodParam.PeriodEnd.Minute.ToString();
          HiddenFieldEndUTCSeconds.Value = periodParam.PeriodEnd.Second.ToString();

        }
        else
        {
          DropDownListPeriodValues.Visible = true;
          PlaceHolderCustom.Visible = false;
          string strDate = string.Empty;
          // Adds one entry per step back through Previous; the loop ends only once the period
          // starts before the date three years back from today (UTC) and its offset is also below
          // iOffset.
          while (periodParam.PeriodStart >= DateTime.UtcNow.Date.AddYears(-3) || periodParam.PeriodOffset >= iOffset)
          {
            // Daily entries show only the start date, other kinds show start and end, each
            // converted to the session's local time and formatted as a short date in the session's
            // culture.
            strDate = (periodParam is DailyReportParameter)
                        ? Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(periodParam.PeriodStart).ToString("d", Privitix.Directory.Session.CurrentSession.Locale.CultureInfo)
                        : Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(periodParam.PeriodStart).ToString("d", Privitix.Directory.Session.CurrentSession.Locale.CultureInfo) + " - "
                          + Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(periodParam.PeriodEnd).ToString("d", Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
            ListItem item = new ListItem(strDate, periodParam.PeriodOffset.ToString());
            // Only the entry whose offset equals iOffset is selected; if none matches, the list
            // reports its first entry as selected.
            item.Selected = periodParam.PeriodOffset == iOffset;
            DropDownListPeriodValues.Items.Add(item);
            periodParam = periodParam.Previous();
          }
          // The first period that failed the loop test is still added, unselected, as the last
          // entry, and ButtonPeriodPaging_Click reads the last entry as the lower bound of the
          // list.
          strDate = (periodParam is DailyReportParameter)
                      ? Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(periodParam.PeriodStart).ToString("d", Privitix.Directory.Session.CurrentSession.Locale.CultureInfo)
                      : Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(periodParam.PeriodStart).ToString("d", Privitix.Directory.Session.CurrentSession.Locale.CultureInfo) + " - "
                        + Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(periodParam.PeriodEnd).ToString("d", Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
          DropDownListPeriodValues.Items.Add(new ListItem(strDate, periodParam.PeriodOffset.ToString()));
        }
      }

      #endregion

      #region IReportSqlParameterInstanceControl Members

      public void Update(string strParamName, object value)
      {
      }

      /// <summary>
      /// Returns null when the stored parameter is not a PeriodReportSqlParameter. A fixed kind
      /// gives two elements, kind and selected offset, for example { Weekly, -1 }; Custom gives
      /// four: kind, 0, and the start and end ticks.
      /// </summary>
      public object GetValue()
      {
        object value = null;
        ReportSqlParameter param = Param.ToParam();
        if (param is PeriodReportSqlParameter)
        {
          PeriodReportSqlParameter.PeriodKind kind = (PeriodReportSqlParameter.PeriodKind)Enum.Parse(typeof(PeriodReportSqlParameter.PeriodKind), DropDownListParamValues.SelectedItem.Value);
          if (kind == PeriodReportSqlParameter.PeriodKind.Custom)
          {
            // The hidden fields are read as UTC parts and converted to the session's local time
            // before their ticks are taken; a blank or non-numeric field makes int.Parse throw.
            DateTime dtStartUTC = new DateTime(int.Parse(HiddenFieldStartUTCYear.Value),
                                               int.Parse(HiddenFieldStartUTCMonth.Value),
                                               int.Parse(HiddenFieldStartUTCDate.Value),
                                               int.Parse(HiddenFieldStartUTCHours.Value),
                                               int.Parse(HiddenFieldStartUTCMinutes.Value),
                                               int.Parse(HiddenFieldStartUTCSeconds.Value),
                                               DateTimeKind.Utc);
            DateTime dtEndUTC = new DateTime(int.Parse(HiddenFieldEndUTCYear.Value),
                                               int.Parse(HiddenFieldEndUTCMonth.Value),
                                               int.Parse(HiddenFieldEndUTCDate.Value),
                                               int.Parse(HiddenFieldEndUTCHours.Value),
                                               int.Parse(HiddenFieldEndUTCMinutes.Value),
                                               int.Parse(HiddenFieldEndUTCSeconds.Value),
                                               DateTimeKind.Utc);

            DateTime dtStart = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(dtStartUTC);
            DateTime dtEnd = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime(dtEndUTC);
            value = new object[] { (PeriodReportSqlParameter.PeriodKind)Enum.Parse(typeof(PeriodReportSqlParameter.PeriodKind), DropDownListParamValues.SelectedItem.Value), 0, dtStart.Ticks, dtEnd.Ticks };
          }
          else
          {
            value = new object[] { (PeriodReportSqlParameter.PeriodKind)Enum.Parse(typeof(PeriodReportSqlParameter.PeriodKind), DropDownListParamValues.SelectedItem.Value), Convert.ToInt32(DropDownListPeriodValues.SelectedValue) };
          }          
        }
        return value;
      }

      /// <summary>
      /// Selects the kind that matches the concrete type of param and rebuilds the period list for
      /// it: fixed kinds pre-select offset -1, while a CustomPeriodParameter2 brings its own offset
      /// and period. ValueChanged is raised afterwards with GetValue's array, also when param is
      /// not periodical.
      /// </summary>
      public void SetValue(ReportParameter param)
      {
        ReportSqlParameter sqlParam = Param.ToParam();

        if (param is PeroidicalParameter)
        {
          int iOffset = 0;
          foreach (ListItem item in DropDownListParamValues.Items)
          {
            if (param is DailyReportParameter)
            {
              item.Selected = item.Value == "Daily";
              iOffset = -1;
            }
            else if (param is WeeklyReportParameter)
            {
              item.Selected = item.Value == "Weekly";
              iOffset = -1;
            }
            else if (param is MonthlyReportParameter)
            {
              item.Selected = item.Value == "Monthly";
              iOffset = -1;
            }
            else if (param is CustomPeriodParameter2)
            {
              item.Selected = item.Value == "Custom";
              iOffset = ((CustomPeriodParameter2)param).PeriodOffset;
            }
          }

          BindPeriodValues(iOffset, param as PeroidicalParameter);
        }

        ValueChanged(Name, GetValue());
      }

      /// <summary>
      /// Takes "Kind|offset" for fixed kinds, so "Monthly|-2" becomes { n, -2 }, or
      /// "Custom|start;end", whose two parts pass on unparsed as strings. Input without exactly one
      /// "|" or, for Custom, exactly one ";" is ignored, and an unknown kind throws. The result is
      /// applied through SetValue(ReportParameter).
      /// </summary>
      public void SetValue(string strvalue)
      {
        ReportSqlParameter sqlParam = Param.ToParam();

        if (sqlParam is PeriodReportSqlParameter)
        {
          string[] values = strvalue.Split(new char[] { '|' });
          if (values.Length == 2)
          {
            string strValue = values[0];
            // n is the kind's integer value parsed ignoring case, while kind is parsed with case
            // and picks the branch.
            int n = (int)Enum.Parse(typeof(PeriodReportSqlParameter.PeriodKind), strValue, true);
            PeriodReportSqlParameter.PeriodKind kind = (PeriodReportSqlParameter.PeriodKind)Enum.Parse(typeof(PeriodReportSqlParameter.PeriodKind), strValue);
            if (kind == PeriodReportSqlParameter.PeriodKind.Custom)
            {
              string[] strValues = values[1].Split(new char[] { ';' });
              if (strValues.Length == 2)
              {
                SetValue(sqlParam.ToStorableParameter(new object[] { n, strValues[0], strValues[1] }));
              }
            }
            else
            {
              int iOffset = 0;
              // A non-numeric offset leaves the control unchanged and raises no event.
              if (int.TryParse(values[1], out iOffset))
              {
                SetValue(sqlParam.ToStorableParameter(new object[] { n, iOffset }));
              }
            }
          }
        }
      }

      #endregion


      protected void ButtonDelete_Click(object sender, EventArgs e)
      {
        Deleting(this, EventArgs.Empty);
      }

      protected void ButtonEdit_Click(object sender, EventArgs e)
      {
        Editing(this, EventArgs.Empty);
      }

      public ReportParameterSelectorControl ParentControl 
      {
        get { return m_Parent; } set { m_Parent = value; } 
      }
      /// <summary>
      /// ViewState keys carry the UniqueID prefix so several instances on one page keep apart.
      /// Initiated reads false until Render sets it, since Convert.ToBoolean turns a missing entry
      /// into false.
      /// </summary>
      public bool Initiated
      {
        get { return Convert.ToBoolean(ViewState[UniqueID + "I"]); }
        set { ViewState[UniqueID + "I"] = value; }
      }
      /// <summary>
      /// Null until InitControl runs, so every member that calls Param.ToParam depends on it.
      /// </summary>
      public ParamRepr Param
      {
        get { return (ParamRepr)ViewState[UniqueID + "P"]; }
        set { ViewState[UniqueID + "P"] = value; }
      }

      public string Name
      {
        get { return (string)ViewState[UniqueID + "NAME"]; }
        set { ViewState[UniqueID + "NAME"] = value; }
      }

      public ReportDefinitionContext ReportDefinitionContext
      {
        get { return (ReportDefinitionContext)ViewState[UniqueID + "ReportDefinitionContext"]; }
        set { ViewState[UniqueID + "ReportDefinitionContext"] = value; }
      }

      /// <summary>
      /// A new kind rebuilds the offset list with -1 pre-selected and drops any custom period, then
      /// notifies listeners; exceptions go to ControlError instead of escaping.
      /// </summary>
      protected void DropDownListParamValues_SelectedValueChanged(object sender, EventArgs e)
      {
        try
        {
          ReportSqlParameter param = Param.ToParam();
          if (param is PeriodReportSqlParameter)
          {
            BindPeriodValues(-1, null);
          }

          ValueChanged(Name, GetValue());
        }
        catch (Exception ex)
        {
          ControlError(this, new ErrorEventArgs(ex));
        }
      }

      /// <summary>
      /// Turns the current choice into a parameter through ToStorableParameter, steps it one period
      /// with Next or Previous and writes it back. For Custom the new start and end go straight
      /// into the hidden fields with no time zone shift. For fixed kinds the list is treated as
      /// highest offset first and lowest last: one entry is added when the new offset lies beyond
      /// either end, and then that offset is selected. ValueChanged is not raised here.
      /// </summary>
      protected void ButtonPeriodPaging_Click(object sender, EventArgs e)
      {
        try
        {
          PeroidicalParameter param = (PeroidicalParameter)Param.ToParam().ToStorableParameter(GetValue());
          param = sender.Equals(ButtonPeriodNext) ? param.Next() : param.Previous();

          if (param is CustomPeriodParameter2)
          {
            HiddenFieldStartUTCYear.Value = param.PeriodStart.Year.ToString();
            HiddenFieldStartUTCMonth.Value = param.PeriodStart.Month.ToString();
            HiddenFieldStartUTCDate.Value = param.PeriodStart.Day.ToString();
            HiddenFieldStartUTCHours.Value = param.PeriodStart.Hour.ToString();
            HiddenFieldStartUTCMinutes.Value = param.PeriodStart.Minute.ToString();
            HiddenFieldStartUTCSeconds.Value = param.PeriodStart.Second.ToString();

            HiddenFieldEndUTCYear.Value = param.PeriodEnd.Year.ToString();
            HiddenFieldEndUTCMonth.Value = param.PeriodEnd.Month.ToString();
            HiddenFieldEndUTCDate.Value = param.PeriodEnd.Day.ToString();
            HiddenFieldEndUTCHours.Value = param.PeriodEnd.Hour.ToString();
            HiddenFieldEndUTCMinutes.Value = param.PeriodEnd.Minute.ToString();
            HiddenFieldEndUTCSeconds.Value = param.PeriodEnd.Second.ToString();
          }
          else
          {
            if (param.PeriodOffset > int.Parse(DropDownListPeriodValues.Items[0].Value))
            {               
              // These labels use the server culture's short date and no time zone conversion,
              // unlike the entries built by BindPeriodValues.
              string strDate = param is DailyReportParameter ? param.PeriodStart.ToShortDateString() : param.PeriodStart.ToShortDateString() + " - " + param.PeriodEnd.ToShortDateString();
              DropDownListPeriodValues.Items.Insert(0, new ListItem(strDate, param.PeriodOffset.ToString()));
            }
            else if (param.PeriodOffset < int.Parse(DropDownListPeriodValues.Items[DropDownListPeriodValues.Items.Count - 1].Value))
            {
              string strDate = param is DailyReportParameter ? param.PeriodStart.ToShortDateString() : param.PeriodStart.ToShortDateString() + " - " + param.PeriodEnd.ToShortDateString();
              DropDownListPeriodValues.Items.Add(new ListItem(strDate, param.PeriodOffset.ToString()));
            }

            // Select item in list.
            foreach (ListItem item in DropDownListPeriodValues.Items)
            {
              item.Selected = item.Value == param.PeriodOffset.ToString();
            }
          }
        }
        catch (Exception ex)
        {
          ControlError(this, new ErrorEventArgs(ex));
        }
      }
      #region IReportParameterInstanceControl Members

      /// <summary>
      /// Reads false when unset or when there is no ViewState.
      /// </summary>
      public bool Hidden
      {
        get{ return ViewState != null && ViewState[UniqueID + "HIDDEN"] != null ? (bool)ViewState[UniqueID + "HIDDEN"] : false;}
        set { ViewState[UniqueID + "HIDDEN"] = value; }
      }

      /// <summary>
      /// Makes the hide checkbox visible and ticks it to match; ToogleHiddenEnabled acts on the
      /// checkbox only once it is visible.
      /// </summary>
      public void SetVisibility(bool hidden)
      {
        CheckBoxVisibility.Visible = true;
        CheckBoxVisibility.Checked = hidden;
        Hidden = hidden;        
      }

      public bool GetVisibility()
      {
        return Hidden;
      }

      protected void CheckBoxVisibility_CheckedChanged(object sender, EventArgs e)
      {
        Hidden = CheckBoxVisibility.Checked;
      }

      public void ToogleHiddenEnabled(bool enabled)
      {
        if (CheckBoxVisibility.Visible)
          CheckBoxVisibility.Enabled = enabled;
      }

      #endregion


      #region IReportParameterInstanceControl Members


      public void HideUnselectedValues(bool hide)
      {
        
      }

      #endregion

      #region IReportParameterInstanceControl Members


      public void EnableValues(ReportParameter parameter)
      {
        
      }

      #endregion
    }
  }
