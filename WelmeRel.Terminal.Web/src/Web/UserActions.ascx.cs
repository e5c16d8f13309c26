// Packages
using System;
using Privitix;
using Privitix.Web.UI;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WelmeRel.Online.Directory;
using System.Collections.Generic;
using WelmeRel.Terminal.UserAction;
using Privitix.Directory;

namespace WelmeRel.Terminal.Web
{
  /// <summary>
  /// Filters logged user actions by application, user, category, message text and time range, and
  /// shows the matches in a paged grid whose cells link back into the filters.
  /// </summary>
  public class UserActions : UserControlBase, ILayoutContent
  {
    protected PlaceHolder PlaceHolderApplication;
    protected DropDownList DropDownListApplication;
    protected DropDownList DropDownListUser;
    protected DropDownList DropDownListCategory;
    protected TextBox TextBoxMessage;
    protected TextBox TextBoxStartDate;
    protected TextBox TextBoxStartTime;
    protected TextBox TextBoxEndDate;
    protected TextBox TextBoxEndTime;
    protected Button ButtonDateTimeHour;
    protected Button ButtonDateTimeDay;
    protected Button ButtonFilter;
    protected GridView GridViewActions;
    protected PlaceHolder PlaceHolderEmpty;

    // Default values
    private int m_iApplicationID = 0;
    /// <summary>
    /// Copied into the grid by m_InitControls, so it must be set before the first load.
    /// </summary>
    private int m_iPageSize = 30;

    // Properties
    public int ApplicationID
    {
      get { return m_iApplicationID; }
      set { m_iApplicationID = value; }
    }
    public int PageSize
    {
      get { return m_iPageSize; }
      set { m_iPageSize = value; }
    }

    // Init
    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);
      if (!IsPostBack)
      {
        // m_InitControls clears every list before filling it, so running it from both Page_Load
        // and OnLoaded ends in the same state.
        m_InitControls();
      }
    }

    public void OnLoaded(bool bIsPostBack)
    {
      if (!bIsPostBack)
        m_InitControls();
    }

    private void m_InitControls()
    {
      // Paging
      GridViewActions.Style.Add("border-collapse", "separate");
      GridViewActions.Style.Add("width", "100%");
      GridViewActions.Style.Add("margin", "0");
      GridViewActions.PageSize = PageSize;
      PlaceHolderEmpty.Visible = true;

      // Applications
      DropDownListApplication.Items.Clear();
      // The blank entry carries "0", which the filter passes on as "any application".
      DropDownListApplication.Items.Add(new ListItem(string.Empty, "0"));
      ApplicationReader readerApps = new ApplicationReader();
      List<ApplicationBag> lstApps = new List<ApplicationBag>(readerApps.GetAll(0, -1));
      lstApps.Sort(delegate(ApplicationBag a, ApplicationBag b)
      {
        // Sorts case-insensitively by name.
        return a.Name.ToLowerInvariant().CompareTo(b.Name.ToLowerInvariant());
      }
      );
      foreach (ApplicationBag bagApp in lstApps)
      {
        ListItem liApp = new ListItem(bagApp.Name, bagApp.ID.ToString());
        // Preselects the application matching ApplicationID, if one was set.
        liApp.Selected = bagApp.ID == ApplicationID;
        DropDownListApplication.Items.Add(liApp);
      }

      // Users
      DropDownListApplication_SelectedIndexChanged(null, null);
      // With a fixed ApplicationID the chooser is hidden but stays selected, so every filter
      // remains limited to that application.
      if (ApplicationID > 0)
      {
        PlaceHolderApplication.Visible = false;
      }

      // Filter categories
      UserActionReader reader = new UserActionReader();
      DropDownListCategory.Items.Clear();
      // The blank first entry leaves the category unfiltered.
      DropDownListCategory.Items.Add(string.Empty);
      foreach (string strCategory in reader.GetCategories())
      {
        DropDownListCategory.Items.Add(strCategory);
      }

      // Filter text & time
      TextBoxMessage.Text = string.Empty;
      // The start defaults to one hour before now in local time, and the end fields are left
      // empty.
      DateTime dtLocalNow = WebContext.Locale.TimeZone.ToLocalTime(DateTime.UtcNow.AddHours(-1));
      TextBoxStartDate.Text = dtLocalNow.ToString("yyyy-MM-dd");
      TextBoxStartTime.Text = dtLocalNow.ToString("HH:mm");
    }

    protected void DropDownListApplication_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The blank entry parses to 0, which leaves the user list empty.
      int iAppID = Convert.ToInt32(DropDownListApplication.SelectedValue);
      DropDownListUser.Items.Clear();
      if (iAppID > 0)
      {
        GateUserReader readerUsers = new GateUserReader();
        List<GateUserBag> lstUsers = new List<GateUserBag>(readerUsers.GetGateUserByApplication(iAppID));
        lstUsers.Sort(delegate(GateUserBag a, GateUserBag b)
        {
          // Users without a name compare as equal; they are dropped from the list below anyway.
          if (!String.IsNullOrEmpty(a.Name) && !String.IsNullOrEmpty(b.Name))
            return a.Name.ToLowerInvariant().CompareTo(b.Name.ToLowerInvariant());

          return 0;
        }
        );

        foreach (GateUserBag bagUser in lstUsers)
        {
          if (!string.IsNullOrEmpty(bagUser.Name))
            DropDownListUser.Items.Add(new ListItem(bagUser.Name, bagUser.Id.ToString()));
        }

        // The blank "0" entry is added only when at least one named user exists.
        if (DropDownListUser.Items.Count > 0)
          DropDownListUser.Items.Insert(0, new ListItem(string.Empty, "0"));
      }

      // A disabled list makes ButtonFilter_Click use user 0.
      DropDownListUser.Enabled = DropDownListUser.Items.Count > 0;
    }

    protected void ButtonDateTimeHour_Click(object sender, EventArgs e)
    {
      DateTime dtStart, dtEnd;
      m_GetDateTime(out dtStart, out dtEnd);
      // m_GetDateTime returns UTC, so the start is converted back to local time and then moved one
      // hour earlier. For example, 10:30 becomes 09:30. An unparsable start is left unchanged, and
      // the filter still runs.
      if (dtStart != DateTime.MinValue)
      {
        dtStart = WebContext.Locale.TimeZone.ToLocalTime(dtStart);
        TextBoxStartDate.Text = dtStart.AddHours(-1.0).ToString("yyyy-MM-dd");
        TextBoxStartTime.Text = dtStart.AddHours(-1.0).ToString("HH:mm");
      }
      ButtonFilter_Click(null, null);
    }

    protected void ButtonDateTimeDay_Click(object sender, EventArgs e)
    {
      DateTime dtStart, dtEnd;
      m_GetDateTime(out dtStart, out dtEnd);
      if (dtStart != DateTime.MinValue)
      {
        dtStart = WebContext.Locale.TimeZone.ToLocalTime(dtStart);
        // Same as the hour button, but the start moves one day earlier.
        TextBoxStartDate.Text = dtStart.AddDays(-1.0).ToString("yyyy-MM-dd");
        TextBoxStartTime.Text = dtStart.AddDays(-1.0).ToString("HH:mm");
      }
      ButtonFilter_Click(null, null);
    }

    protected void ButtonFilter_Click(object sender, EventArgs e)
    {
      // Read filter data
      int iUserID = DropDownListUser.Enabled ? Convert.ToInt32(DropDownListUser.SelectedValue) : 0;
      int iAppID = Convert.ToInt32(DropDownListApplication.SelectedValue);
      string strCategory = DropDownListCategory.SelectedValue;
      string strMessage = TextBoxMessage.Text;
      DateTime startTime, endTime;
      // An empty or unparsable start or end comes back as DateTime.MinValue.
      m_GetDateTime(out startTime, out endTime);

      // Search UserActions using filter parameters
      UserActionReader readerUserActions = new UserActionReader();
      List<UserActionBag> lstActions = new List<UserActionBag>(readerUserActions.GetFiltered(iUserID, iAppID, strCategory, strMessage, startTime, endTime));
      // Ordered by descending ID, not by the Time field.
      lstActions.Sort(delegate(UserActionBag a, UserActionBag b)
      {
        // Sort newest-first
        return b.ID.CompareTo(a.ID);
      }
      );

      // Update DataGrid
      GridViewActions.DataSource = lstActions;
      GridViewActions.DataBind();
      // The empty placeholder is hidden after any filter, even one that returns no rows.
      PlaceHolderEmpty.Visible = false;
    }

    private void m_GetDateTime(out DateTime dtStart, out DateTime dtEnd)
    {
      dtStart = DateTime.MinValue;
      dtEnd = DateTime.MinValue;
      // Date and time are joined with a space and parsed in the current culture. On success the
      // result is converted from the locale's time zone to UTC.
      if (DateTime.TryParse(TextBoxStartDate.Text + " " + TextBoxStartTime.Text, out dtStart))
        dtStart = WebContext.Locale.TimeZone.ToUniversalTime(dtStart);
      if (DateTime.TryParse(TextBoxEndDate.Text + " " + TextBoxEndTime.Text, out dtEnd))
        dtEnd = WebContext.Locale.TimeZone.ToUniversalTime(dtEnd);
    }

    protected void GridViewActions_RowDataBound(object sender, GridViewRowEventArgs e)
    {
      GridViewRow row = e.Row;
      if (row.RowType == DataControlRowType.DataRow)
      {
        UserActionBag bag = (UserActionBag)row.DataItem;
        if (bag != null)
        {
          // Date
          row.Cells[0].Text = WebContext.Locale.TimeZone.ToLocalTime(bag.Time).ToString();
          // Application
          LinkButton lnkbtnApp = (LinkButton)row.Cells[1].FindControl("LinkButtonApplication");
          lnkbtnApp.Text = !string.IsNullOrEmpty(bag.ApplicationName) ? System.Web.HttpUtility.HtmlEncode(bag.ApplicationName) : "-";
          HiddenField hfApp = (HiddenField)row.Cells[1].FindControl("HiddenFieldApplication");
          // The hidden fields keep the IDs that the link click handlers read back.
          hfApp.Value = bag.ApplicationID.ToString();
          // User
          LinkButton lnkbtnUser = (LinkButton)row.Cells[2].FindControl("LinkButtonUser");
          lnkbtnUser.Text = !string.IsNullOrEmpty(bag.UserName) ? System.Web.HttpUtility.HtmlEncode(bag.UserName) : "-";
          HiddenField hfUser = (HiddenField)row.Cells[2].FindControl("HiddenFieldUser");
          hfUser.Value = bag.UserID.ToString();
          // Category
          LinkButton lnkbtnCategory = (LinkButton)row.Cells[3].FindControl("LinkButtonCategory");
          // Encoded here and decoded again by LinkButtonCategory_Click.
          lnkbtnCategory.Text = System.Web.HttpUtility.HtmlEncode(bag.Category);
          // Message
          row.Cells[4].Text = System.Web.HttpUtility.HtmlEncode(bag.Message);
          // ObjectData
          if (!string.IsNullOrEmpty(bag.ObjectData))
          {
            // The control found under this name is an HTML container holding the encoded object
            // data. Rows without data hide their link instead.
            HtmlContainerControl hcObjectData = (HtmlContainerControl)row.Cells[5].FindControl("HiddenFieldObjectData");
            hcObjectData.InnerHtml = System.Web.HttpUtility.HtmlEncode(bag.ObjectData);
          }
          else
          {
            LinkButton lnkbtnObjectData = (LinkButton)row.Cells[5].FindControl("LinkButtonObjectData");
            lnkbtnObjectData.Visible = false;
          }

          row.CssClass = row.RowIndex % 2 == 0 ? "alt1" : "alt2";
        }
      }
    }

    protected void GridViewActions_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      GridViewActions.PageIndex = e.NewPageIndex;
      // Rebinds with the current filter values so that the new page index is applied.
      ButtonFilter_Click(null, null);
    }

    protected void LinkButtonUser_Click(object sender, EventArgs e)
    {
      LinkButton lnkbtn = (LinkButton)sender;

      // Application
      HiddenField hfApp = (HiddenField)lnkbtn.Parent.Parent.FindControl("HiddenFieldApplication"); // go up 2 nodes in DOM
      // The link's parent is its cell, and one level up is the row, which also holds the
      // application cell. The user list is rebuilt for that application before the user is chosen.
      DropDownListApplication.SelectedValue = hfApp.Value;
      DropDownListApplication_SelectedIndexChanged(null, null);
      // User
      HiddenField hfUser = (HiddenField)lnkbtn.Parent.FindControl("HiddenFieldUser");
      // The user is selected only if present in the rebuilt list, which holds named users only.
      // Otherwise the blank entry stays selected.
      if (DropDownListUser.Items.FindByValue(hfUser.Value) != null)
        DropDownListUser.SelectedValue = hfUser.Value;

      // Filter
      ButtonFilter_Click(null, null);
    }

    protected void LinkButtonApplication_Click(object sender, EventArgs e)
    {
      LinkButton lnkbtn = (LinkButton)sender;

      // Application
      HiddenField hfApp = (HiddenField)lnkbtn.Parent.FindControl("HiddenFieldApplication");
      DropDownListApplication.SelectedValue = hfApp.Value;
      DropDownListApplication_SelectedIndexChanged(null, null);

      // Filter
      ButtonFilter_Click(null, null);
    }

    protected void LinkButtonCategory_Click(object sender, EventArgs e)
    {
      LinkButton lnkbtn = (LinkButton)sender;

      // Category
      DropDownListCategory.SelectedValue = System.Web.HttpUtility.HtmlDecode(lnkbtn.Text);

      // Filter
      ButtonFilter_Click(null, null);
    }
  }
}
