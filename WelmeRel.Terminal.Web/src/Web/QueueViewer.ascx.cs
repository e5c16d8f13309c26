/*
 * Lets a user browse either the commands queue or the SMS queue. The results can be filtered by a
 * time window, delivery status, free text and, for commands, the command name. This control
 * gathers the filter input and passes it out through the `OnFilterQueue` event. Results come back
 * through `ListCommandsQueue` or `ListSmsQueue`, each of which binds one grid, shows it and hides
 * the other. Times are entered and shown in the user's local time and shifted by the session-held
 * `TimezoneOffset` in both directions. The row-bound handlers write cell HTML by hand, with
 * element ids keyed by row index that their `onclick` calls to `queueViewer` pass along.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;

using WelmeRel.Online.Command;
using WelmeRel.Terminal.Presentation;

using Privitix.Message;
using Privitix.Web.UI;
using Privitix.Web;

namespace WelmeRel.Terminal.Web
{
    public class QueueViewer : UserControlBase, IQueueViewerView, ILayoutContent
    {
        protected Label pErrorQueueViewer;
        protected RadioButtonList rblQueue;
        protected TextBox tbStartDate;
        protected TextBox tbStartTime;
        protected TextBox tbEndDate;
        protected TextBox tbEndTime;
        protected Button btnDateTimeHour;
        protected Button btnDateTimeDay;
        protected Button btnDateTimeClear;
        protected CheckBoxList cblStatus;
        protected TextBox tbFullText;
        /// <summary>
        /// Holds the command-name filter; selecting a queue toggles its visibility.
        /// </summary>
        protected HtmlGenericControl pnlCommand;
        protected DropDownList ddlCommand;
        protected Button btnFilter;
        protected PlaceHolder phResults;
        /// <summary>
        /// Shown only when the results-count label is visible, that is, when the last listing
        /// returned rows.
        /// </summary>
        protected PlaceHolder phCSV;
        protected Button btnCSV;
        protected Label lblResultsCount;
        protected GridView gvCommandsQueue;
        protected GridView gvSmsQueue;

        /// <summary>
        /// Kept in session so it survives postbacks. It reads as 0 when there is no session or
        /// nothing is stored. Callers add it with `AddMinutes` to turn entered times into query
        /// times, and subtract it to show stored timestamps.
        /// </summary>
        public double TimezoneOffset
        {
            get { return Session == null || Session["TimezoneOffset"] == null ? 0 : (double)Session["TimezoneOffset"]; }
            set { if (Session != null) Session["TimezoneOffset"] = value; }
        }

        public void OnLoaded(bool bIsPostBack)
        {
            // A presenter is created with this view on every load, postback or not, before any
            // filter call can run.
            QueueViewerPresenter presenter = new QueueViewerPresenter(this);

            if (!bIsPostBack)
            {
                // Set only on first load; postbacks read back the session value.
                this.TimezoneOffset = base.WebContext.Locale.TimeZone.UTCOffset / -60.0;
                InitControls();
                // Runs the filter once so the first view shows the last hour's results without a
                // click.
                btnFilter_Click(null, null);
            }

            // The script tag is registered once per control type and key, so several loads on the
            // same page do not add it twice.
            if (!this.Page.ClientScript.IsStartupScriptRegistered(this.GetType(), "queue_viewer"))
            {
                this.Page.ClientScript.RegisterStartupScript(
                    this.GetType(),
                    "queue_viewer",
                    "<script type=\"text/javascript\" src=\"..\\Resources\\ScriptPlugins\\com.WelmeRel\\TerminalWindow\\QueueViewer.js\"></script>");
            }
        }

        private void InitControls()
        {
            m_InitGridView(gvCommandsQueue);
            m_InitGridView(gvSmsQueue);
            BindQueueRadioBoxes();
            BindStatusCheckBoxes();
            BindCommandDropDown();
            
            // Both `queue` and `filter` must be present. The time fields are then cleared so the
            // text filter applies over all time, and the filter runs with these values.
            if (Request.QueryString["queue"] != null
                && Request.QueryString["filter"] != null)
            {
                // An unknown queue value finds no item, so `IndexOf` returns -1 and no queue stays
                // selected.
                rblQueue.SelectedIndex = rblQueue.Items.IndexOf(rblQueue.Items.FindByValue(Request.QueryString["queue"]));
                tbStartDate.Text = "";
                tbStartTime.Text = "";
                tbEndDate.Text = "";
                tbEndTime.Text = "";
                tbFullText.Text = Request.QueryString["filter"];
                btnFilter_Click(null, null);
            }
            else
            {
                // By default the window starts one hour before now in the user's local time, and
                // the end is left blank, which means no upper bound.
                tbStartDate.Text = DateTime.UtcNow.AddMinutes(-TimezoneOffset).AddHours(-1).ToString("yyyy-MM-dd");
                tbStartTime.Text = DateTime.UtcNow.AddMinutes(-TimezoneOffset).AddHours(-1).ToString("HH:mm");
            }
        }

        private void m_InitGridView(GridView gv)
        {
            gv.Style.Add("border-collapse", "separate");
            gv.Style.Add("width", "100%");
            gv.Style.Add("margin", "0");
        }

        private void BindQueueRadioBoxes()
        {
            // Item text doubles as the value, so `SelectedValue` passes `Commands` or `SMS` to the
            // filter event. `Commands` starts selected.
            ListItem item = new ListItem("Commands");
            item.Selected = true;
            rblQueue.Items.Add(item);
            rblQueue.Items.Add("SMS");
        }

        private void BindStatusCheckBoxes()
        {
            // Each text must be a `DeliveryStatus` member name, because `GetSelectedStatusList`
            // turns checked items into enum values with `Enum.Parse`.
            cblStatus.Items.Add("Queued");
            cblStatus.Items.Add("Delivered");
            cblStatus.Items.Add("PermanentFailure");
            cblStatus.Items.Add("Pending");
        }

        private void BindCommandDropDown()
        {
            // The empty first item lets the user pick no command, which passes an empty name to
            // the filter.
            ddlCommand.Items.Add(string.Empty);

            GateCmdReader cmdReader = new GateCmdReader();
            List<GateCmd> cmdList = new List<GateCmd>(cmdReader.GetAll());

            // Only commands flagged `Outgoing` are offered.
            cmdList = cmdList.FindAll(delegate(GateCmd match)
            {
                return match.Outgoing;
            }
            );

            // A command whose `Name` getter throws sorts after the other one. If `a` throws, 1 is
            // returned; if only `b` throws, -1 is returned. The remaining names compare with
            // `string.CompareTo`.
            cmdList.Sort(delegate(GateCmd a, GateCmd b) {
                string aName = string.Empty;
                string bName = string.Empty;

                try
                {
                    aName = a.Name;
                }
                catch (Exception)
                {
                    return 1;
                }

                try
                {
                    bName = b.Name;
                }
                catch (Exception)
                {
                    return -1;
                }

                return aName.CompareTo(bName);
            });
            
            foreach (GateCmd cmd in cmdList)
            {
                // Commands whose `Name` throws are left out. A `ListItem` built from a name has
                // the same text and value, so `Contains` skips repeated names.
                try
                {
                    ListItem item = new ListItem(cmd.Name);

                    if (!ddlCommand.Items.Contains(item))
                    {
                        ddlCommand.Items.Add(item);
                    }
                }
                catch (Exception) { }
            }
        }

        protected void rblQueue_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // CmdName filter only applies to commands
            pnlCommand.Visible = !pnlCommand.Visible;
            // Visibility is flipped rather than set from the chosen item; with exactly two items,
            // each change switches the queue.
            btnFilter_Click(sender, e);
        }

        /// <summary>
        /// Widens the window by moving its start back one hour, for example from 14:30 to 13:30, or
        /// from 00:30 to 23:30 on the previous day. The end is left as it is.
        /// </summary>
        protected void btnDateTimeHour_Click(object sender, EventArgs e)
        {
            DateTime dtStartTime, dtEndTime;
            try
            {
                GetStartAndEndTime(out dtStartTime, out dtEndTime);
            }
            catch (Exception ex)
            {
                SetError("An error occurred. (" + ex.Message + ")");
                return;
            }

            // `MinValue` means the start fields were blank, so the start becomes one hour before
            // now in local time.
            if (dtStartTime == DateTime.MinValue)
            {
                tbStartDate.Text = DateTime.UtcNow.AddMinutes(-TimezoneOffset).AddHours(-1).ToString("yyyy-MM-dd");
                tbStartTime.Text = DateTime.UtcNow.AddMinutes(-TimezoneOffset).AddHours(-1).ToString("HH:mm");
            }
            else
            {
                tbStartDate.Text = dtStartTime.AddHours(-1).ToString("yyyy-MM-dd");
                tbStartTime.Text = dtStartTime.AddHours(-1).ToString("HH:mm");
            }
            btnFilter_Click(sender, e);
        }

        /// <summary>
        /// Same as the hour button but steps back one day. A blank start becomes this time
        /// yesterday in local time.
        /// </summary>
        protected void btnDateTimeDay_Click(object sender, EventArgs e)
        {
            DateTime dtStartTime, dtEndTime;
            try
            {
                GetStartAndEndTime(out dtStartTime, out dtEndTime);
            }
            catch (Exception ex)
            {
                SetError("An error occurred. (" + ex.Message + ")");
                return;
            }

            if (dtStartTime == DateTime.MinValue)
            {
                tbStartDate.Text = DateTime.UtcNow.AddMinutes(-TimezoneOffset).AddDays(-1).ToString("yyyy-MM-dd");
                tbStartTime.Text = DateTime.UtcNow.AddMinutes(-TimezoneOffset).AddDays(-1).ToString("HH:mm");
            }
            else
            {
                tbStartDate.Text = dtStartTime.AddDays(-1).ToString("yyyy-MM-dd");
                tbStartTime.Text = dtStartTime.AddDays(-1).ToString("HH:mm");
            }
            btnFilter_Click(sender, e);
        }

        /// <summary>
        /// Only empties the fields; the grid is not refreshed until the next filter.
        /// </summary>
        protected void btnDateTimeClear_Click(object sender, EventArgs e)
        {
            tbStartDate.Text = "";
            tbStartTime.Text = "";
            tbEndDate.Text = "";
            tbEndTime.Text = "";
        }
        
        protected void btnFilter_Click(object sender, EventArgs e)
        {
            // With no handler attached, the click does nothing and no error is shown.
            if (OnFilterQueue != null)
            {
                try
                {
                    DateTime dtStartTime, dtEndTime;

                    GetStartAndEndTime(out dtStartTime, out dtEndTime);
                    // The `MinValue` "no bound" marker is passed on unshifted.
                    if (dtStartTime != DateTime.MinValue)
                    {
                        // Entered local time goes back to query time; with an offset of 60, an
                        // entered 10:00 is sent as 11:00.
                        dtStartTime = dtStartTime.AddMinutes(TimezoneOffset);
                    }
                    if (dtEndTime != DateTime.MinValue)
                    {
                        dtEndTime = dtEndTime.AddMinutes(TimezoneOffset);
                    }
                    // The command name is passed even when the SMS queue is selected.
                    OnFilterQueue(rblQueue.SelectedValue, dtStartTime, dtEndTime, GetSelectedStatusList(), tbFullText.Text, ddlCommand.SelectedValue);
                }
                catch (Exception ex)
                {
                    // Date parse failures and exceptions thrown by the handler both end up in the
                    // error label with their message.
                    SetError("An error occurred. (" + ex.Message + ")");
                }
            }
        }

        /// <summary>
        /// A bound is set only when both its date and time boxes are filled; a half-filled pair
        /// counts as no bound. `DateTime.Parse` uses the current culture and throws on text it
        /// cannot read.
        /// </summary>
        private void GetStartAndEndTime(out DateTime dtStartTime, out DateTime dtEndTime)
        {
            dtStartTime = DateTime.MinValue;
            dtEndTime = DateTime.MinValue;

            if (!String.IsNullOrEmpty(tbStartDate.Text) && !String.IsNullOrEmpty(tbStartTime.Text))
            {
                dtStartTime = DateTime.Parse(tbStartDate.Text + " " + tbStartTime.Text);
            }
            if (!String.IsNullOrEmpty(tbEndDate.Text) && !String.IsNullOrEmpty(tbEndTime.Text))
            {
                dtEndTime = DateTime.Parse(tbEndDate.Text + " " + tbEndTime.Text);
            }
        }

        private List<DeliveryStatus> GetSelectedStatusList()
        {
            List<DeliveryStatus> statusList = new List<DeliveryStatus>();
            foreach (ListItem item in cblStatus.Items)
            {
                if (item.Selected)
                {
                    // Converts each checked item's text into its `DeliveryStatus` value; no items
                    // checked gives an empty list.
                    DeliveryStatus status = (DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), item.Value);
                    statusList.Add(status);
                }
            }
            return statusList;
        }


        protected void gvCommandsQueue_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow row = e.Row;
            if (row.RowType == DataControlRowType.DataRow)
            {
                // Rows whose data item is not a `CmdQueueItemBag` keep their default cells.
                CmdQueueItemBag bag = row.DataItem as CmdQueueItemBag;
                if (bag != null)
                {
                    // The command name becomes a link that passes the queue item ID and row index
                    // to `queueViewer.getArgs`. It sits next to a hidden `pnlArgs_<row>` div with
                    // the same row index. Only the name is HTML-encoded; the other parts are
                    // numbers.
                    row.Cells[0].Text =
                        "<a href=\"javascript:void(0)\" onclick=\"return queueViewer.getArgs("
                        + bag.ID
                        + ", "
                        + row.RowIndex
                        + ");\">"
                        + Server.HtmlEncode(bag.CommandName)
                        + "</a><div id=\"pnlArgs_"
                        + row.RowIndex
                        + "\" style=\"display:none;\"></div>"
                        ;
                    row.Cells[1].Text = bag.CurrentStep.ToString();
                    row.Cells[2].Text = bag.MaxSteps.ToString();
                    // Failed items show their error description; all others show the current step
                    // description.
                    row.Cells[3].Text = Server.HtmlEncode(bag.DeliveryStatus == DeliveryStatus.PermanentFailure ? bag.ErrorDesc : bag.StepDesc);
                    row.Cells[4].Text = Server.HtmlEncode(bag.ClientDeviceName);
                    row.Cells[5].Text = Server.HtmlEncode(bag.ClientUserName);
                    row.Cells[6].Text = Server.HtmlEncode(bag.SenderUserName);
                    row.Cells[7].Text = bag.DeliveryStatus.ToString();
                    row.Cells[8].Text = bag.Outgoing ? "Out" : "In";
                    // A client timestamp of `MinValue` means none was recorded and shows as a
                    // dash.
                    row.Cells[9].Text = bag.TimestampClient > DateTime.MinValue ? bag.TimestampClient.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") : "-";
                    row.Cells[10].Text = bag.TimestampQueued.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss");
                    // Shows the delivery time, or else the last try time, or else a dash, each
                    // shifted to local time.
                    row.Cells[11].Text = bag.TimestampDelivered > DateTime.MinValue ? bag.TimestampDelivered.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") : bag.TimestampLastTry > DateTime.MinValue ? bag.TimestampLastTry.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") : "-";
                    row.Cells[12].Text = bag.RetryCount.ToString();

                    // Only Queued, Pending and QueuedRequiresAck items can still be aborted.
                    if (bag.DeliveryStatus == DeliveryStatus.Queued ||
                        bag.DeliveryStatus == DeliveryStatus.Pending ||
                        bag.DeliveryStatus == DeliveryStatus.QueuedRequiresAck)
                    {
                        // The select offers value 0 for all of the device's commands or this
                        // item's ID for just this one. The abort button passes the client device
                        // ID and row index to `queueViewer.abortCommand`. Both elements carry the
                        // same row index in their ids.
                        row.Cells[13].Text =
                            "<select name=\"ddlAbort_" + row.RowIndex + "\" id=\"ddlAbort_" + row.RowIndex + "\" style=\"width:50px;\"><option value=\"0\">All for this device</option><option value=\"" + bag.ID + "\">This command only</option></select>"
                            + "<input type=\"button\" id=\"btnAbort_" + row.RowIndex + "\" value=\"Abort\" onclick=\"return queueViewer.abortCommand("
                                        + bag.ClientDeviceID + ", "
                                        + row.RowIndex + ");\" />";
                    }
                    else
                    {
                        // Items in any other state get a disabled abort button.
                        row.Cells[13].Text = "<input type=\"button\" value=\"Abort\" disabled=\"disabled\" />";
                    }

                    // `RowIndex` counts within the current page, so stripes restart on each page.
                    row.CssClass = row.RowIndex % 2 == 0 ? "alt1" : "alt2";
                }
            }
        }

        protected void gvSmsQueue_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow row = e.Row;
            if (row.RowType == DataControlRowType.DataRow)
            {
                // Same pattern as the commands grid. Rows whose data item is not a
                // `ProviderMessageBag` keep their default cells.
                ProviderMessageBag bag = row.DataItem as ProviderMessageBag;
                if (bag != null)
                {
                    row.Cells[0].Text = Server.HtmlEncode(bag.ClientAddress);
                    row.Cells[1].Text = Server.HtmlEncode(bag.Message);
                    row.Cells[2].Text = Server.HtmlEncode(bag.ClientDeviceName);
                    row.Cells[3].Text = Server.HtmlEncode(bag.ClientUserName);
                    row.Cells[4].Text = bag.DeliveryStatus.ToString();
                    row.Cells[5].Text = bag.Outgoing ? "Out" : "In";
                    row.Cells[6].Text = bag.TimestampClient > DateTime.MinValue ? bag.TimestampClient.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") : "-"; 
                    row.Cells[7].Text = bag.TimestampQueued.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss");
                    row.Cells[8].Text = bag.TimestampDelivered > DateTime.MinValue ? bag.TimestampDelivered.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") : bag.TimestampLastTry > DateTime.MinValue ? bag.TimestampLastTry.AddMinutes(-TimezoneOffset).ToString("yyyy-MM-dd HH:mm:ss") : "-"; 
                    row.Cells[9].Text = Server.HtmlEncode(bag.MessageProviderName);
                    row.Cells[10].Text = bag.RetryCount.ToString();

                    // The same three states as in the commands grid allow an abort. The button
                    // passes the client device ID and row index to `queueViewer.abortSms`.
                    if (bag.DeliveryStatus == DeliveryStatus.Queued || 
                        bag.DeliveryStatus == DeliveryStatus.Pending ||
                        bag.DeliveryStatus == DeliveryStatus.QueuedRequiresAck)
                    {
                        row.Cells[11].Text =
                            "<input type=\"button\" id=\"btnAbort_" + row.RowIndex + "\" value=\"Abort\" onclick=\"return queueViewer.abortSms("
                                        + bag.ClientDeviceID + ", "
                                        + row.RowIndex + ");\" />";
                    }
                    else
                    {
                        row.Cells[11].Text = "<input type=\"button\" value=\"Abort\" disabled=\"disabled\" />";
                    }

                    row.CssClass = row.RowIndex % 2 == 0 ? "alt1" : "alt2";
                }
            }
        }

        protected void gvCommandsQueue_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Setting the page index and then rerunning the filter rebinds the grid, so the new
            // page shows data from a fresh query.
            gvCommandsQueue.PageIndex = e.NewPageIndex;
            btnFilter_Click(null, null);
        }

        protected void gvSmsQueue_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            gvSmsQueue.PageIndex = e.NewPageIndex;
            btnFilter_Click(null, null);
        }

        private void SetResultsCount(int iTotalCount, GridView gridView, string strQueue)
        {
            if (iTotalCount > 0)
            {
                // Computes the first row number on the page. Page index 2 with page size 10 gives
                // 3*10 - 10 + 1 = 21. With 7 rows shown, `iEnd` is 27.
                int iStart = (gridView.PageIndex + 1) * gridView.PageSize - (gridView.PageSize) + 1;
                int iEnd = iStart + gridView.Rows.Count - 1;

                lblResultsCount.Text = "Results <strong>" +
                    iStart + " - " + iEnd +
                    "</strong> of <strong>" + iTotalCount + "</strong> in the <strong>" + strQueue + "</strong> queue.<br /><br />";

                lblResultsCount.Visible = true;
            }
            else
            {
                lblResultsCount.Visible = false;
                lblResultsCount.Text = String.Empty;
            }
        }

        protected void btnCsv_Click(object sender, EventArgs e)
        {
            // Exports whichever grid is visible, checking the SMS grid first. If neither is
            // visible, nothing is exported.
            GridView gv = gvSmsQueue.Visible ? gvSmsQueue : gvCommandsQueue.Visible ? gvCommandsQueue : null;
            if (gv == null)
            {
                return;
            }
            // Paging is turned off and the last column, the abort buttons, is hidden. The filter
            // then reruns so the grid binds every matching row before the export reads it.
            gv.AllowPaging = false;

            // Hide/uncheck hidden columns (abort button).
            gv.Columns[gv.Columns.Count - 1].Visible = false;

            // No paging, so we need to fetch all (not ideal)
            btnFilter_Click(null, null);

            //write csv
            GridViewCsvExporter gvCsvExp = new GridViewCsvExporter();

            // The export name follows which grid is visible after the refetch.
            gvCsvExp.Export(gv, gvSmsQueue.Visible ? "SMS" : "Commands", Response);
        }

        #region IQueueViewerView Members

        /// <summary>
        /// Raised by `btnFilter_Click` with the queue name, local-to-query shifted start and end
        /// times (or `MinValue` for no bound), checked statuses, free text and command name.
        /// </summary>
        public event FilterQueueEventHandler OnFilterQueue;

        public void ListCommandsQueue(IEnumerable<CmdQueueItemBag> listQueue)
        {
            gvCommandsQueue.DataSource = listQueue;
            gvCommandsQueue.DataBind();

            // The count is the number of items in the whole list handed in, not just the rows on
            // the current page.
            SetResultsCount(new List<CmdQueueItemBag>(listQueue).Count, gvCommandsQueue, "Commands");

            SetError(String.Empty);

            gvSmsQueue.Visible = false;
            gvCommandsQueue.Visible = true;
            phResults.Visible = true;
            // The CSV button only appears when `SetResultsCount` found at least one result.
            phCSV.Visible = lblResultsCount.Visible;
        }

        public void ListSmsQueue(IEnumerable<ProviderMessageBag> listQueue)
        {
            gvSmsQueue.DataSource = listQueue;
            gvSmsQueue.DataBind();

            SetResultsCount(new List<ProviderMessageBag>(listQueue).Count, gvSmsQueue, "SMS");

            SetError(String.Empty);

            gvCommandsQueue.Visible = false;
            gvSmsQueue.Visible = true;
            phResults.Visible = true;
            phCSV.Visible = lblResultsCount.Visible;
        }

        public void SetError(string strMessage)
        {
            // Only `String.Empty` hides the label. Any other value, including null, is shown with
            // two line breaks appended.
            if (strMessage == String.Empty)
            {
                pErrorQueueViewer.Visible = false;
                pErrorQueueViewer.Text = strMessage;
            }
            else
            {
                pErrorQueueViewer.Text = strMessage + "<br /><br />";
                pErrorQueueViewer.Visible = true;
            }
        }
        public Privitix.ApplicationContext ApplicationContext
        {
            // Exposes the control's web context as the application context for the presenter side.
            get { return WebContext; }
        }
        #endregion
    }
}
