/*
 * Renders a terminal search panel with three alternative result grids: devices that match a search
 * text, unknown connections, and connections from the last N minutes. Button clicks, page-size
 * changes and grid paging raise the view's events with the current text box input. The
 * ITerminalSearchView methods then bind a result list, show one grid, hide the others and write a
 * results-count label. Row binding handlers overwrite cell contents with encoded values, shifted
 * timestamps and links built by hand. These links either call a client-side openTerminal function
 * or open the SiteAdmin queue viewer filtered on the first non-empty identifier. The timezone
 * offset is kept in session so that every row handler can read it.
 */
using System;
using System.Web.UI.DataVisualization.Charting;
using Privitix;
using Privitix.Web.UI;
using WelmeRel.Terminal.Presentation;
using System.Collections.Generic;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using WelmeRel.Terminal;
using WelmeRel.Online.Directory;

namespace WelmeRel.Terminal.Web
{
  /// <summary>
  /// Acts as the ITerminalSearchView for TerminalSearchPresenter. The view raises the On* events,
  /// and the List* and SetError methods fill and toggle the grids and labels.
  /// </summary>
  public class TerminalSearch : UserControlBase, ITerminalSearchView
  {
    protected Label pErrorTerminalSearch;
    protected TextBox tbSearchDevice;
    protected Button btnSearchDevice, btnListUnknownConnections;
    protected TextBox tbListCurrentConnections;
    protected Button btnListCurrentConnections;

    protected PlaceHolder phResults;
    protected PlaceHolder phPageSize;
    protected DropDownList ddlPageSize;
    protected Label lblResultsCount;
    protected GridView gvDevices;
    protected GridView gvUnknownConnections;
    protected GridView gvCurrentConnections;
    protected Terminal Terminal1;

    // TimezoneOffset in hours
    public double TimezoneOffset
    {
      // Returns 0 when there is no session or nothing has been stored yet. The stored value must
      // be a boxed double for the cast to succeed.
      get { return Session != null && Session["TimezoneOffset"] != null ? (double)Session["TimezoneOffset"] : 0; }
      set { if (Session != null) Session["TimezoneOffset"] = value; }
    }

    protected override void Page_Load(object sender, EventArgs e) 
    {
      // Recomputed on every load, postbacks included, as the locale's UTCOffset divided by -60.0.
      // This means row binding later in the request always sees the current locale's value.
      TimezoneOffset = WebContext.Locale.TimeZone.UTCOffset / -(60.0);
      base.Page_Load(sender, e);
      // The presenter is created with this control as its view and is not stored here. The click
      // handlers below do nothing unless something has attached to the On* events.
      new TerminalSearchPresenter(this);
      m_InitGridView(gvDevices);
      m_InitGridView(gvUnknownConnections);
      m_InitGridView(gvCurrentConnections);
    }

    /// <summary>
    /// Inline styles are added on every load and are not kept in view state.
    /// </summary>
    private void m_InitGridView(GridView gv)
    {
      gv.Style.Add("border-collapse", "separate");
      gv.Style.Add("width", "100%");
      gv.Style.Add("margin", "0");
    }

    /// <summary>
    /// JavaScript-encoding runs first so the value fits a single-quoted script string, then
    /// attribute-encoding so it fits the double-quoted onclick attribute. For example, a double
    /// quote becomes \" and then \&amp;quot;, which the browser turns back into \" before the
    /// script runs. A null value becomes an empty string.
    /// </summary>
    private static string m_ScriptArg(string value)
    {
      return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value ?? string.Empty));
    }

    protected void btnSearchDevice_Click(object sender, System.EventArgs e)
    {
      // The search text is passed as typed, including an empty string.
      if (OnSearchDevice != null)
        OnSearchDevice(tbSearchDevice.Text);
    }

    protected void btnListUnknownConnections_Click(object sender, System.EventArgs e)
    {
      if (OnListUnknownConnections != null)
        OnListUnknownConnections(null, null);
    }

    protected void btnListCurrentConnections_Click(object sender, System.EventArgs e)
    {
      if (OnListCurrentConnections != null)
      {
        int iMinutes;
        // Input that does not parse as an integer raises no event and only hides the three grids.
        // phResults and the results label keep their previous state.
        if (int.TryParse(tbListCurrentConnections.Text, out iMinutes))
          OnListCurrentConnections(iMinutes);
        else
        {
          gvDevices.Visible = false;
          gvUnknownConnections.Visible = false;
          gvCurrentConnections.Visible = false;
        }
      }
    }

    protected void ddlPageSize_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Reruns the device search so that ListDevices reads the newly selected page size.
      if (OnSearchDevice != null)
        OnSearchDevice(tbSearchDevice.Text);
    }

    public event SearchDeviceEventHandler OnSearchDevice;
    public event EventHandler OnListUnknownConnections;
    public event ListCurrentConnectionsEventHandler OnListCurrentConnections;

    public void ListDevices(IEnumerable<TerminalDevice> listDevices)
    {
      // The copy gives a count. The original enumerable is bound again below, so it is enumerated
      // twice.
      List<TerminalDevice> listResults = new List<TerminalDevice>(listDevices);

      if (listResults.Count > 0)
        gvDevices.PageSize = ddlPageSize.SelectedValue.Equals("All") ? listResults.Count : Convert.ToInt32(ddlPageSize.SelectedValue);

      gvDevices.DataSource = listDevices;
      gvDevices.DataBind();
      // Called after DataBind because SetResultsCount uses the number of rows on the bound page.
      SetResultsCount(listResults.Count, gvDevices, tbSearchDevice.Text);

      // Passing the empty string hides the error label.
      SetError(string.Empty);
      phPageSize.Visible = true;
      gvDevices.Visible = true;
      gvUnknownConnections.Visible = false;
      gvCurrentConnections.Visible = false;
      phResults.Visible = true;
    }

    public void ListUnknownConnections(IEnumerable<TerminalSessionBag> listTerminalSessions)
    {
      gvUnknownConnections.DataSource = listTerminalSessions;
      gvUnknownConnections.DataBind();
      // The count comes from a fresh list, so the enumerable is enumerated a second time after
      // binding.
      SetResultsCount(new List<TerminalSessionBag>(listTerminalSessions).Count, gvUnknownConnections, "unknown connections");

      phPageSize.Visible = false;
      gvDevices.Visible = false;
      gvUnknownConnections.Visible = true;
      gvCurrentConnections.Visible = false;
      phResults.Visible = true;
    }

    public void ListCurrentConnections(IEnumerable<TerminalSessionBag> listTerminalSessions)
    {
      gvCurrentConnections.DataSource = listTerminalSessions;
      gvCurrentConnections.DataBind();
      // The minutes text is used raw here; SetResultsCount HTML-encodes the whole query string.
      SetResultsCount(new List<TerminalSessionBag>(listTerminalSessions).Count, gvCurrentConnections, "connections last " + tbListCurrentConnections.Text + " minute(s)");

      phPageSize.Visible = false;
      gvDevices.Visible = false;
      gvUnknownConnections.Visible = false;
      gvCurrentConnections.Visible = true;
      phResults.Visible = true;
    }

    public void SetError(string strMessage)
    {
      // Only an exact empty string hides the label; any other message is shown.
      if (strMessage == string.Empty)
      {
        pErrorTerminalSearch.Visible = false;
        pErrorTerminalSearch.Text = strMessage;
      }
      else
      {
        pErrorTerminalSearch.Text = strMessage;
        pErrorTerminalSearch.Visible = true;
      }
    }

    public Privitix.ApplicationContext ApplicationContext { get { return this.WebContext; } }

    /// <summary>
    /// Cell indices are fixed positions of the grid's columns. Header and footer rows are skipped,
    /// and so is any row whose item is not a TerminalDevice.
    /// </summary>
    protected void gvDevices_RowDataBound(object sender, GridViewRowEventArgs e)
    {
      GridViewRow row = e.Row;
      if (row.RowType == DataControlRowType.DataRow)
      {
        TerminalDevice device = row.DataItem as TerminalDevice;
        if (device != null)
        {
          row.Cells[0].Text = HttpUtility.HtmlEncode(device.Device.OwnerUsername);
          row.Cells[1].Text = HttpUtility.HtmlEncode(device.Device.OwnerName);
          row.Cells[2].Text = HttpUtility.HtmlEncode(device.Device.OwnerEmail);
          row.Cells[3].Text = HttpUtility.HtmlEncode(device.Device.IMEI);
          row.Cells[4].Text = HttpUtility.HtmlEncode(device.Device.MSISDN.ToString());
          row.Cells[6].Text = HttpUtility.HtmlEncode(device.Device.ProtocolID);


          // A DateTime.MinValue timestamp means no position, shown as "None". Otherwise commas in
          // the coordinates become dots, so that a culture with a comma decimal separator still
          // yields "59.91" rather than "59,91" in the map query.
          if (device.Device.TimeStamp > DateTime.MinValue){
            row.Cells[7].Text = "<a href=\"http://maps.google.com/maps?q=loc:" + device.Device.Latitude.ToString().Replace(',', '.') + "," + device.Device.Longitude.ToString().Replace(',', '.') + "\" target=\"_blank\">" + device.Device.TimeStamp.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") + "</a>";
          }
          else
            row.Cells[7].Text = "None";

          // The label text goes through m_ScriptArg, while the numeric device ID is inserted
          // directly. The 'DeviceID' argument tells openTerminal which kind of ID follows.
          row.Cells[9].Text = "<a href=\"javascript:void(0)\" onclick=\"return openTerminal('" + m_ScriptArg("Username=" + device.Device.OwnerUsername + " - IMEI=" + device.Device.IMEI + " - Phone=" + device.Device.MSISDN) + "', " + device.Device.ID + ", 'DeviceID', '" + m_ScriptArg(device.Device.ProtocolID) + "');\">Terminal</a>";

          // The first non-empty identifier wins, in this order: IMEI, raw MSISDN, owner username,
          // owner email. For example, a device with no IMEI but a phone number filters on
          // MSISDN.Raw.
          string strFilterObject = string.Empty;
          if (!string.IsNullOrEmpty(device.Device.IMEI))
            strFilterObject = device.Device.IMEI;
          else if (!device.Device.MSISDN.IsEmpty())
            strFilterObject = device.Device.MSISDN.Raw;
          else if (!string.IsNullOrEmpty(device.Device.OwnerUsername))
            strFilterObject = device.Device.OwnerUsername;
          else if (!string.IsNullOrEmpty(device.Device.OwnerEmail))
            strFilterObject = device.Device.OwnerEmail;
          
          if (!string.IsNullOrEmpty(strFilterObject)){
            string strPageCommand = "page=6:1"; // Default: Queue Viewer
            // Pages that implement ITabLayoutPage supply the tab indices of "Queue Viewer" by
            // name, which replace the default command.
            if (Page is ITabLayoutPage){
              KeyValuePair< int, int > pageIndex = ((ITabLayoutPage)Page).GetPageIndex("Queue Viewer");
              strPageCommand = string.Format("page={0}:{1}", pageIndex.Key, pageIndex.Value);
            }
            // Ampersands are written as &amp; inside the href, and the filter value is
            // URL-encoded.
            row.Cells[10].Text = "<a href=\"SiteAdmin.aspx?" + strPageCommand + "&amp;queue=Commands&amp;filter=" + HttpUtility.UrlEncodeUnicode(strFilterObject) + "\">Commands</a>";
            row.Cells[11].Text = "<a href=\"SiteAdmin.aspx?" + strPageCommand + "&amp;queue=SMS&amp;filter=" + HttpUtility.UrlEncodeUnicode(strFilterObject) + "\">SMS</a>";
          }
          else{
            // A dash is shown when there is no identifier to filter the queues on.
            row.Cells[10].Text = "-";
            row.Cells[11].Text = "-";
          }


          // Cell 5 is left as bound when the device has no definition.
          if (device.DeviceDefinition != null)
            row.Cells[5].Text = HttpUtility.HtmlEncode(device.DeviceDefinition.DisplayName);
          if (device.Application != null){
            System.Text.StringBuilder stRow = new System.Text.StringBuilder();
            // Writes one link per application, each followed by a line break, with the application
            // name HTML-encoded.
            foreach (Privitix.Directory.Application app in device.Application){
              stRow.Append("<a href=\"SiteAdmin.aspx?page=0:0&appid=");
              stRow.Append(app.ID);
              stRow.Append("\" runat=\"server\">");
              stRow.Append(HttpUtility.HtmlEncode(app.Name));
              stRow.Append("</a><br />");
            }
            row.Cells[8].Text = stRow.ToString();
          }

          // RowIndex counts within the current page, so striping restarts on each page.
          row.CssClass = row.RowIndex % 2 == 0 ? "alt1" : "alt2";
        }
      }
    }

    protected void gvUnknownConnections_RowDataBound(object sender, GridViewRowEventArgs e)
    {
      GridViewRow row = e.Row;
      if (row.RowType == DataControlRowType.DataRow)
      {
        TerminalSessionBag tsb = row.DataItem as TerminalSessionBag;
        if (tsb != null)
        {
          row.Cells[0].Text = tsb.ID.ToString();
          row.Cells[1].Text = HttpUtility.HtmlEncode(tsb.Protocol);

          // DateTime.MinValue means the session was never used.
          if (tsb.LastUsed > DateTime.MinValue)
            row.Cells[2].Text = tsb.LastUsed.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss");
          else
            row.Cells[2].Text = "Never";

          // Unknown connections have only a session ID, so the terminal is opened by
          // 'TerminalSessionID'.
          row.Cells[3].Text = "<a href=\"javascript:void(0)\" onclick=\"return openTerminal('ID=" + tsb.ID + "', " + tsb.ID + ", 'TerminalSessionID', '" + m_ScriptArg(tsb.Protocol) + "');\">Terminal</a>";

          row.CssClass = row.RowIndex % 2 == 0 ? "alt1" : "alt2";
        }
      }
    }

    protected void gvCurrentConnections_RowDataBound(object sender, GridViewRowEventArgs e)
    {
      GridViewRow row = e.Row;
      if (row.RowType == DataControlRowType.DataRow)
      {
        TerminalSessionBag tsb = row.DataItem as TerminalSessionBag;
        if (tsb != null)
        {
          row.Cells[0].Text = tsb.ID.ToString();
          row.Cells[1].Text = HttpUtility.HtmlEncode(tsb.Username);
          row.Cells[2].Text = HttpUtility.HtmlEncode(tsb.IMEI);
          row.Cells[3].Text = HttpUtility.HtmlEncode(tsb.Phone);
          row.Cells[4].Text = HttpUtility.HtmlEncode(tsb.Protocol);

          if (tsb.LastUsed > DateTime.MinValue)
            row.Cells[5].Text = tsb.LastUsed.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss");
          else
            row.Cells[5].Text = "Never";

          // When a device is attached, the terminal opens by device ID with a fuller label.
          // Otherwise it falls back to the session ID, as for unknown connections.
          if (tsb.Device.HasValue)
            row.Cells[6].Text = "<a href=\"javascript:void(0)\" onclick=\"return openTerminal('" + m_ScriptArg("ID=" + tsb.ID + " - Username=" + tsb.Username + " - IMEI=" + tsb.IMEI + " - Phone=" + tsb.Phone) + "', " + tsb.Device.Value.ID + ", 'DeviceID', '" + m_ScriptArg(tsb.Protocol) + "');\">Terminal</a>";
          else
            row.Cells[6].Text = "<a href=\"javascript:void(0)\" onclick=\"return openTerminal('ID=" + tsb.ID + "', " + tsb.ID + ", 'TerminalSessionID', '" + m_ScriptArg(tsb.Protocol) + "');\">Terminal</a>";

          // The priority is IMEI, then phone, then username; sessions offer no email.
          string strFilterObject = string.Empty;
          if (!string.IsNullOrEmpty(tsb.IMEI))
            strFilterObject = tsb.IMEI;
          else if (!string.IsNullOrEmpty(tsb.Phone))
            strFilterObject = tsb.Phone;
          else if (!string.IsNullOrEmpty(tsb.Username))
            strFilterObject = tsb.Username;

          if (!string.IsNullOrEmpty(strFilterObject))
          {
            string strPageCommand = "page=6:1"; // Default: Queue Viewer
            if (Page is ITabLayoutPage)
            {
              KeyValuePair<int, int> pageIndex = ((ITabLayoutPage)Page).GetPageIndex("Queue Viewer");
              strPageCommand = string.Format("page={0}:{1}", pageIndex.Key, pageIndex.Value);
            }
            row.Cells[7].Text = "<a href=\"SiteAdmin.aspx?" + strPageCommand + "&queue=Commands&amp;filter=" + HttpUtility.UrlEncodeUnicode(strFilterObject) + "\">Commands</a>";
            row.Cells[8].Text = "<a href=\"SiteAdmin.aspx?" + strPageCommand + "&queue=SMS&amp;filter=" + HttpUtility.UrlEncodeUnicode(strFilterObject) + "\">SMS</a>";
          }
          else
          {
            row.Cells[7].Text = "-";
            row.Cells[8].Text = "-";
          }

          row.CssClass = row.RowIndex % 2 == 0 ? "alt1" : "alt2";
        }
      }
    }

    protected void gvDevices_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      // The new index is set before the search event is raised, so that the presenter's rebind
      // shows the requested page.
      gvDevices.PageIndex = e.NewPageIndex;
      btnSearchDevice_Click(null, null);
    }

    protected void gvUnknownConnections_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      gvUnknownConnections.PageIndex = e.NewPageIndex;
      btnListUnknownConnections_Click(null, null);
    }

    protected void gvCurrentConnections_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      gvCurrentConnections.PageIndex = e.NewPageIndex;
      // If the minutes text no longer parses, paging only hides the grids.
      btnListCurrentConnections_Click(null, null);
    }

    protected void SetResultsCount(int iTotalCount, GridView gridView, string strQuery)
    {
      if (iTotalCount > 0)
      {
        // Works out to PageIndex * PageSize + 1. For example, page index 2 with a size of 10 gives
        // 3*10-10+1 = 21. If that page holds 5 rows, end is 21+5-1 = 25.
        int start = (gridView.PageIndex + 1) * gridView.PageSize - gridView.PageSize + 1;
        int end = start + gridView.Rows.Count - 1;

        // An empty query is shown as a pair of quotes; any other query is HTML-encoded.
        lblResultsCount.Text = "Results <strong>" + start + " - " + end + "</strong> of <strong>" + iTotalCount + "</strong> for <strong>" + (string.IsNullOrEmpty(strQuery) ? "\"\"" : HttpUtility.HtmlEncode(strQuery)) + "</strong>.<br /><br />";
        lblResultsCount.Visible = true;
      }
      else
      {
        lblResultsCount.Visible = false;
        lblResultsCount.Text = string.Empty;
      }
    }
  }
}
