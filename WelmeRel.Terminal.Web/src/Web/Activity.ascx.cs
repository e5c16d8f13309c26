/*
 * A user control that lets a user filter activity records by time range, user names, applications
 * and interfaces. It shows the results in a paged, sortable grid and can merge overlapping records
 * into groups. It also reports total active time and exports the grid as CSV. OnLoaded builds an
 * ActivityPresenter for this view and, on first load, fills the filters and runs btnFilter_Click,
 * which converts the local time range to UTC and raises OnFilter. Records given to ShowResults
 * pass through IP filtering, optional ApplyGrouping, sorting and binding. Shared state is the
 * session's TimezoneOffset, the sort key and direction kept in ViewState, and the filter text
 * boxes, which several methods re-read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Directory.Activity;
using Privitix.Directory.Activity.Presentation;
using WelmeRel.Online.Directory;
using WelmeRel.Online;
using WelmeRel.Terminal;

namespace WelmeRel.Terminal.Web
{
    /// <summary>
    /// A Web Forms user control that also acts as the activity view. OnLoaded takes the postback
    /// flag, and ShowResults and SetError are the view members that put results and messages on the
    /// page.
    /// </summary>
    public class Activity : Privitix.Web.UI.UserControlBase, Privitix.Web.UI.ILayoutContent, Privitix.Directory.Activity.Presentation.IActivityView
    {
        /// <summary>
        /// Error label driven only through SetError: hidden when the message is empty, shown with
        /// two line breaks appended otherwise.
        /// </summary>
        protected System.Web.UI.WebControls.Label pErrorActivityViewer;
        /// <summary>
        /// Start and end date and time boxes hold local times as text in the session culture's
        /// short patterns. A range end counts only when both its date box and its time box are
        /// filled.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox tbStartDate;
        protected System.Web.UI.WebControls.TextBox tbStartTime;
        protected System.Web.UI.WebControls.TextBox tbEndDate;
        protected System.Web.UI.WebControls.TextBox tbEndTime;
        protected System.Web.UI.WebControls.Button btnDateTimeHour;
        protected System.Web.UI.WebControls.Button btnDateTimeDay;
        protected System.Web.UI.WebControls.Button btnDateTimeClear;
        /// <summary>
        /// Item 0 is the literal "All"; every later item carries an application ID as its value,
        /// which GetApplicationIDs parses back with int.Parse.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlApplications;
        /// <summary>
        /// Comma-separated user names; GetUserIDs looks each one up separately after trimming.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox tbUsers;
        protected System.Web.UI.WebControls.CheckBoxList cblInterfaces;
        /// <summary>
        /// Index 0 means no grouping; any other selected index makes ShowResults group the records
        /// and hide the start column.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList rblApplyGrouping;
        /// <summary>
        /// Item texts are compared with the exact strings "User", "Application", "IP" and
        /// "Interface" in ApplyGrouping, so other texts group nothing.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBoxList cblGroupBy;
        protected System.Web.UI.WebControls.Label lbMyIP;
        /// <summary>
        /// When checked, ShowResults drops records whose IP equals the current request's client
        /// address, the same value shown in lbMyIP.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox cbIgnoreMyIP;
        protected System.Web.UI.WebControls.Button btnFilter;
        protected System.Web.UI.WebControls.PlaceHolder phResults;
        protected System.Web.UI.WebControls.PlaceHolder phCSV;
        protected System.Web.UI.WebControls.Button btnCSV;
        protected System.Web.UI.WebControls.PlaceHolder phPageSize;
        protected System.Web.UI.WebControls.DropDownList ddlPageSize;
        protected System.Web.UI.WebControls.Label lblDurationSum;
        protected System.Web.UI.WebControls.Label lblResultsCount;
        protected System.Web.UI.WebControls.GridView gvResults;

        /// <summary>
        /// Raised by btnFilter_Click with a UTC range plus user, application and interface lists;
        /// when nothing has subscribed, filtering does nothing.
        /// </summary>
        public event FilterActivityEventHandler OnFilter;

        public void OnLoaded(bool bIsPostBack)
        {
            // A presenter is built for this view on every load, postback or not, before the first
            // filter run below.
            ActivityPresenter activityPresenter = new ActivityPresenter(this);

            if (bIsPostBack == false)
            {
                // Saves the offset in session for later requests. The stored value is the locale's
                // UTCOffset divided by -60, so its sign is the opposite of UTCOffset, as with
                // JavaScript's getTimezoneOffset.
                this.TimezoneOffset = this.WebContext.Locale.TimeZone.UTCOffset / -60.0;
                this.InitControls();
                // First load always runs one filter so the grid is filled without a click.
                this.btnFilter_Click(null, null);
            }
            else
            {
                // Restores the sort chosen on an earlier request. Without this the fields fall
                // back to "Start" and -1 (newest first) on every postback.
                if (this.ViewState["SortBy"] != null) this.m_strSortBy = (string)this.ViewState["SortBy"];
                if (this.ViewState["SortDir"] != null) this.m_iSortDir = (int)this.ViewState["SortDir"];
            }
        }

        //Control Methods

        private void InitControls()
        {
            // Styles are set before any data binding so the first rendered grid already uses them.
            this.m_InitGridView(this.gvResults);
            this.BindSearchFilters();

            // Default search start to one hour ago
            if (Request.QueryString["activity"] != null && Request.QueryString["filter"] != null)
            {
                this.tbStartDate.Text = "";
                this.tbStartTime.Text = "";
                this.tbEndDate.Text = "";
                this.tbEndTime.Text = "";
                this.tbUsers.Text = Request.QueryString["filter"];
                this.btnFilter_Click(null, null);
            }
            else
            {
                // Now in local time minus one hour: with UTC 12:00 and a stored offset of -120,
                // AddMinutes(120) gives 14:00 local, and the start becomes 13:00. The end boxes
                // stay empty, so the range is open-ended.
                this.tbStartDate.Text = this.FormatDate(DateTime.UtcNow.AddMinutes(-this.TimezoneOffset).AddHours(-1));
                this.tbStartTime.Text = this.FormatTime(DateTime.UtcNow.AddMinutes(-this.TimezoneOffset).AddHours(-1));
            }
            // Shows the client address that cbIgnoreMyIP excludes from results.
            this.lbMyIP.Text = Request.UserHostAddress;
        }

        /// <summary>
        /// Formats with the session culture's short time pattern so that GetStartAndEndTime can
        /// parse the text back with the same culture.
        /// </summary>
        private string FormatTime(DateTime dt)
        {
            return dt.ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo.DateTimeFormat.ShortTimePattern, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
        }

        /// <summary>
        /// Short date counterpart of FormatTime, using the same session culture for round-tripping.
        /// </summary>
        private string FormatDate(DateTime dt)
        {
            return dt.ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo.DateTimeFormat.ShortDatePattern, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
        }

        /// <summary>
        /// Binds values to Applications combobox and Interfaces list
        /// </summary>
        private void BindSearchFilters()
        {
            // Binds Filters
            this.ddlApplications.Items.Add("All");
            // Reads all applications; the list is copied so it can be sorted without touching the
            // reader's result.
            ApplicationReader applicationReader = new ApplicationReader();
            List<ApplicationBag> applications = new List<ApplicationBag>(applicationReader.GetAll(0, -1));
            // Sorts by name with string.CompareTo, which is culture-sensitive. "All" was added
            // before the loop, so it stays at index 0.
            applications.Sort((x, y) => { return x.Name.CompareTo(y.Name); });
            foreach (ApplicationBag application in applications)
            {
                // Text is the name and value is the ID as a string, parsed back later by
                // GetApplicationIDs.
                this.ddlApplications.Items.Add(new ListItem(application.Name, application.ID.ToString()));
            }

            // ListItem(string) uses the text as the value too, so the "g" enum names added here
            // are what Enum.Parse reads back in GetInterfaces.
            this.cblInterfaces.Items.Add(InterfaceType.Desktop.ToString("g"));
            this.cblInterfaces.Items.Add(InterfaceType.Mobile.ToString("g"));
            this.cblInterfaces.Items.Add(InterfaceType.Soap.ToString("g"));
        }

        private void m_InitGridView(GridView gv)
        {
            // Fixed inline styles for the results grid: separated borders, full width, no margin.
            gv.Style.Add("border-collapse", "separate");
            gv.Style.Add("width", "100%");
            gv.Style.Add("margin", "0");
        }

        //Properties
        public double TimezoneOffset
        {
            // Returns 0 when there is no session or no stored value, which makes local and UTC
            // times equal in every conversion. The cast requires the stored object to be a double,
            // which the setter provides.
            get
            {
                // timezone offset is stored in minutes.
                // converted to JavaScript’s Date.getTimezoneOffset format.
                return (this.Session != null) && (this.Session["TimezoneOffset"] != null) ? (double)this.Session["TimezoneOffset"] : 0;
            }
            set
            {
                // Without a session the value is silently not stored, and the getter keeps
                // returning 0.
                if(this.Session!=null)
                    this.Session["TimezoneOffset"] = value;
            }
        }

        /// <summary>
        /// Reads the range from the text boxes as local times. DateTime.MinValue and
        /// DateTime.MaxValue act as "unbounded" when a date or time box is empty. DateTime.Parse
        /// throws on unreadable text, so every caller either catches or runs inside a caller's try.
        /// </summary>
        private void GetStartAndEndTime(out DateTime dtStartTime, out DateTime dtEndTime)
        {
            dtStartTime = DateTime.MinValue;
            dtEndTime = DateTime.MaxValue;

            // Calculate start and end time
            if (!string.IsNullOrEmpty(this.tbStartDate.Text) && !string.IsNullOrEmpty(this.tbStartTime.Text))
            {
                // Joins date and time with a space and parses both with the session culture, the
                // same one FormatDate and FormatTime used.
                dtStartTime = DateTime.Parse(((this.tbStartDate.Text + " ") + this.tbStartTime.Text), Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
            }
            if (!string.IsNullOrEmpty(this.tbEndDate.Text) && !string.IsNullOrEmpty(this.tbEndTime.Text))
            {
                dtEndTime = DateTime.Parse(((this.tbEndDate.Text + " ") + this.tbEndTime.Text), Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
            }
        }

        //Events
        protected void btnDateTimeHour_Click(object sender, EventArgs e)
        {
            // Widens the search by moving the start one hour earlier and keeping the end as it is,
            // then filters again.
            DateTime startTime, endTime;

            try
            {
                this.GetStartAndEndTime(out startTime, out endTime);
            }
            catch (Exception ex)
            {
                // A parse failure leaves the boxes unchanged and skips filtering.
                this.SetError("An error occurred. (" + ex.Message + ")");
                return;
            }

            // prepare start time for next search
            if (startTime == DateTime.MinValue)
            {
                // With no start given, the new start is one hour before the current local time
                // rather than one hour before MinValue, which would throw.
                this.tbStartDate.Text = this.FormatDate(DateTime.UtcNow.AddMinutes(-this.TimezoneOffset).AddHours(-1));
                this.tbStartTime.Text = this.FormatTime(DateTime.UtcNow.AddMinutes(-this.TimezoneOffset).AddHours(-1));
            }
            else
            {
                // An existing start of 13:00 becomes 12:00.
                this.tbStartDate.Text = this.FormatDate(startTime.AddHours(-1));
                this.tbStartTime.Text = this.FormatTime(startTime.AddHours(-1));
            }
            this.btnFilter_Click(sender, e);
        }
        /// <summary>
        /// Same as the hour button but steps back one day; a start at 13:00 becomes 13:00 on the
        /// previous day.
        /// </summary>
        protected void btnDateTimeDay_Click(object sender, EventArgs e)
        {
            DateTime startTime, endTime;

            try
            {
                this.GetStartAndEndTime(out startTime, out endTime);
            }
            catch (Exception ex)
            {
                this.SetError("An error occurred. (" + ex.Message + ")");
                return;
            }

            // prepare start time for next search

            if (startTime == DateTime.MinValue)
            {
                this.tbStartDate.Text = this.FormatDate(DateTime.UtcNow.AddMinutes(-this.TimezoneOffset).AddDays(-1));
                this.tbStartTime.Text = this.FormatTime(DateTime.UtcNow.AddMinutes(-this.TimezoneOffset).AddDays(-1));
            }
            else
            {
                this.tbStartDate.Text = this.FormatDate(startTime.AddDays(-1));
                this.tbStartTime.Text = this.FormatTime(startTime.AddDays(-1));
            }
            this.btnFilter_Click(sender, e);
        }
        /// <summary>
        /// Only clears the boxes; no filter runs, so the grid keeps its old results until the next
        /// filter.
        /// </summary>
        protected void btnDateTimeClear_Click(object sender, EventArgs e)
        {
            this.tbStartDate.Text = "";
            this.tbStartTime.Text = "";
            this.tbEndDate.Text = "";
            this.tbEndTime.Text = "";
        }
        /// <summary>
        /// Changing page size re-runs the filter, because ShowResults reads ddlPageSize when it
        /// binds.
        /// </summary>
        protected void ddlPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.btnFilter_Click(null,null);
        }
        /// <summary>
        /// Runs only when OnFilter has a subscriber. Parse, lookup and handler errors are all
        /// caught and shown through SetError.
        /// </summary>
        protected void btnFilter_Click(object sender, EventArgs e)
        {
            if (this.OnFilter != null)
            {
                 try
                 {
                     DateTime startTime, endTime;

                     this.GetStartAndEndTime(out startTime, out endTime);

                     // Adding timezone offset
                     if (startTime != DateTime.MinValue)
                     {
                         // Converts local input to UTC: local 14:00 with a stored offset of -120
                         // becomes 12:00. The sentinel check matters because adding minutes to
                         // MinValue or MaxValue would throw.
                         startTime = startTime.AddMinutes(this.TimezoneOffset);
                     }

                     if (endTime != DateTime.MaxValue)
                     {
                         endTime = endTime.AddMinutes(this.TimezoneOffset);
                     }

                     // Perform filtering
                     OnFilter(startTime, endTime, this.GetUserIDs(), this.GetApplicationIDs(), this.GetInterfaces());
                 }
                 catch (Exception ex)
                 {
                     this.SetError("An error occurred. (" + ex.Message + ")");
                 }
            }
        }


        /// <summary>
        /// Returns the checked interfaces. When none are checked it returns all three, so an empty
        /// selection never filters everything out.
        /// </summary>
        private List<InterfaceType> GetInterfaces()
        {
            List<InterfaceType> interfaces = new List<InterfaceType>();
            foreach (ListItem item in this.cblInterfaces.Items)
            {
                if (item.Selected)
                {
                    interfaces.Add((InterfaceType)Enum.Parse(typeof(InterfaceType), item.Value));
                }
            }
            // Always select all if nothing is selected
            if (interfaces.Count == 0)
                foreach (ListItem item in this.cblInterfaces.Items)
                {
                    interfaces.Add((InterfaceType)Enum.Parse(typeof(InterfaceType), item.Value));
                }

            return interfaces;
        }

        /// <summary>
        /// "All" at index 0 expands to every listed application ID from item 1 on; any other choice
        /// gives a one-element list.
        /// </summary>
        private List<int> GetApplicationIDs()
        {
            List<int> lApplicationIDs = new List<int>();
            if (this.ddlApplications.SelectedIndex == 0)
            {
                //All selected
                for (int i = 1; i < this.ddlApplications.Items.Count; ++i)
                {
                    lApplicationIDs.Add(int.Parse(this.ddlApplications.Items[i].Value));
                }
            }
            else
            {
                lApplicationIDs.Add(int.Parse(this.ddlApplications.SelectedValue));
            }
            return lApplicationIDs;
        }

        /// <summary>
        /// Returns null, not an empty list, when the box is blank. Names that resolve to an Id of
        /// zero or less are skipped, so a box holding only unknown names gives an empty list, which
        /// differs from null.
        /// </summary>
        private List<int> GetUserIDs()
        {
            if (String.IsNullOrEmpty(tbUsers.Text.Trim()))
            {
                return null;
            }

            List<int> lUserIds = new List<int>();
            string[] strUsernames = this.tbUsers.Text.Trim().Split(',');

            GateUserReader reader = new GateUserReader();
            foreach (string strUsername in strUsernames)
            {
                GateUserBag user =
                    reader.GetUserByUsername(strUsername.Trim());

                if (user.Id > 0)
                {
                    lUserIds.Add(user.Id);
                }
            }

            return lUserIds;
        }

        /// <summary>
        /// Filters, optionally groups, sizes pages, sorts, binds and then fills the count and
        /// duration labels, in that order. Grouping must come before sorting because it replaces
        /// the record list.
        /// </summary>
        public void ShowResults(IEnumerable<ActivityBag> activityBags)
        {
            if (this.cbIgnoreMyIP.Checked)
            {
                // Reuses the incoming list when it is already a List, otherwise copies it. FindAll
                // returns a new list either way.
                List<ActivityBag> tmpBags = (activityBags as List<ActivityBag>) ?? (new List<ActivityBag>(activityBags));
                activityBags = tmpBags.FindAll(x => x.IP != Request.UserHostAddress);
            }

            //// Applying grouping
            if (this.rblApplyGrouping.SelectedIndex != 0)
            {
                // Columns 4 to 6 are the start, login and logout cells filled in
                // gvResults_RowDataBound. A grouped row spans many records, so its start time is
                // hidden.
                this.gvResults.Columns[4].Visible = false;
                this.gvResults.Columns[5].Visible = false;
                this.gvResults.Columns[6].Visible = false;
                activityBags = ApplyGrouping(activityBags, false);
            }
            else
            {
                this.gvResults.Columns[4].Visible = true;
                this.gvResults.Columns[5].Visible = false;
                this.gvResults.Columns[6].Visible = false;
                this.gvResults.Columns[4].ItemStyle.Width = 200;
            }

            // Materialises the sequence once so that Count, Sort and binding all work on the same
            // list.
            List<ActivityBag> lActivityBags = (activityBags as List<ActivityBag>) ?? (new List<ActivityBag>(activityBags));
            if (lActivityBags.Count > 0)
            {
                // "All" sets the page size to the record count, giving a single page. It is only
                // set when there are records, because a GridView page size below 1 is rejected.
                this.gvResults.PageSize = this.ddlPageSize.SelectedValue.Equals("All") ? lActivityBags.Count : Convert.ToInt32(this.ddlPageSize.SelectedValue)
                    ;
            }
            // Sorts the whole list before binding, so paging shows slices of the sorted order.
            lActivityBags.Sort(GetSortComparison());
            this.gvResults.DataSource = lActivityBags;
            this.gvResults.DataBind();

            // Count and duration use the full list, not just the rows on the current page.
            SetResultsCount(lActivityBags.Count, this.gvResults);
            SetDurationTotal(lActivityBags, this.gvResults);

            this.SetError(string.Empty);
            this.phResults.Visible = true;
            this.gvResults.Visible = true;
            // CSV export and page size controls appear only when there is something to show.
            this.phCSV.Visible = lActivityBags.Count > 0;
            this.phPageSize.Visible = lActivityBags.Count > 0;
        }

        /// <summary>
        /// Merges records in two phases. With bTotal false, the keys are the checked group-by
        /// items, or all four when none are checked. With bTotal true the key list stays empty, so
        /// every key test passes and all records fold into one. The method changes Start, Timestamp
        /// and text fields on the ActivityBag objects it is given.
        /// </summary>
        private IEnumerable<ActivityBag> ApplyGrouping(IEnumerable<ActivityBag> activityBags, bool bTotal)
        {
            List<string> listKeys = new List<string>();

            if (!bTotal)
            {
                foreach (ListItem item in this.cblGroupBy.Items)
                    if (item.Selected)
                        listKeys.Add(item.Text);

                // Always use all unchecked.
                if (listKeys.Count == 0)
                    listKeys.AddRange(new string[] { "User", "Application", "IP", "Interface" });
            }

            List<ActivityBag> lGroupedActivityBags = new List<ActivityBag>();
            List<ActivityBag> lBagsLeftForInspection = new List<ActivityBag>(activityBags);

            bool bBagsCombined;
            // Each pass adds every remaining record to the output or merges it into an output
            // group with the same key values whose interval overlaps or touches its own. Passes
            // repeat on the output while any merge happened, because a widened interval may now
            // reach another group. Example: 10:00-10:30 and 10:20-11:00 for the same user become
            // 10:00-11:00.
            do
            {
                bBagsCombined = false;

                foreach (ActivityBag bag in lBagsLeftForInspection)
                {
                    List<ActivityBag> lBagsToCombineWith = lGroupedActivityBags.FindAll(x =>
                        (!listKeys.Contains("User") || x.Username == bag.Username) &&
                        (!listKeys.Contains("Application") || x.ApplicationID == bag.ApplicationID) &&
                        (!listKeys.Contains("IP") || x.IP == bag.IP) &&
                        (!listKeys.Contains("Interface") || x.Interface == bag.Interface));

                    // Keep boolean variable to keep track of changes, because a bag might should be merged with
                    // more than one if not only the first item in the list lBagsToCombineWith would be merged.
                    bool bBagMergedWithBagInList = false;
                    if (lBagsToCombineWith.Count > 0)
                        foreach (ActivityBag found in lBagsToCombineWith)
                        {
                            // A group is found again by the ID of the record that started it.
                            int iIndexInList = lGroupedActivityBags.FindIndex(x => x.ID == found.ID);
                            // The record begins at or before the group and reaches into it, so the
                            // group's start moves back to the record's start.
                            if (bag.Start <= lGroupedActivityBags[iIndexInList].Start && bag.Timestamp >= lGroupedActivityBags[iIndexInList].Start)
                            {
                                lGroupedActivityBags[iIndexInList].Start = bag.Start;
                                MergeNonGroupDataFromBagToBagInList(listKeys, lGroupedActivityBags, iIndexInList, bag);
                                bBagMergedWithBagInList = true;
                            }

                            // The record reaches past the group's end and starts at or before it,
                            // so the group's end moves forward.
                            if (bag.Timestamp >= lGroupedActivityBags[iIndexInList].Timestamp && bag.Start <= lGroupedActivityBags[iIndexInList].Timestamp)
                            {
                                lGroupedActivityBags[iIndexInList].Timestamp = bag.Timestamp;
                                MergeNonGroupDataFromBagToBagInList(listKeys, lGroupedActivityBags, iIndexInList, bag);
                                bBagMergedWithBagInList = true;
                            }

                            // A bag lying wholly inside the grouped bag adds no time but still
                            // belongs to the group.
                            if (bag.Start >= lGroupedActivityBags[iIndexInList].Start && bag.Timestamp <= lGroupedActivityBags[iIndexInList].Timestamp)
                            {
                                // A record lying wholly inside the group leaves the interval
                                // unchanged.
                                MergeNonGroupDataFromBagToBagInList(listKeys, lGroupedActivityBags, iIndexInList, bag);
                                bBagMergedWithBagInList = true;
                            }
                        }

                    // A record that overlapped no group starts a new group of its own.
                    if (!bBagMergedWithBagInList)
                        // No activity bag existed that could be merge with.
                        lGroupedActivityBags.Add(bag);
                    else
                        bBagsCombined = true;
                }

                if (bBagsCombined)
                {
                    // The merged groups become the input of the next pass, and a fresh output list
                    // is started.
                    lBagsLeftForInspection = lGroupedActivityBags;
                    lGroupedActivityBags = new List<ActivityBag>();
                }

            } while (bBagsCombined);

            List<ActivityBag> lTotalActivityBags = new List<ActivityBag>();

            DateTime startTime, endTime;

            // The range is converted to UTC exactly as in btnFilter_Click, so it matches the UTC
            // record times.
            this.GetStartAndEndTime(out startTime, out endTime);

            if (startTime != DateTime.MinValue)
            {
                startTime = startTime.AddMinutes(this.TimezoneOffset);
            }

            if (endTime != DateTime.MaxValue)
            {
                endTime = endTime.AddMinutes(this.TimezoneOffset);
            }

            foreach (ActivityBag bag in lGroupedActivityBags)
            {
                // Spans reporting period, returning fixed value for duration.
                if (bag.Start < startTime) bag.Start = startTime;
                // Clips each group to the requested range. With an open range the sentinels leave
                // it untouched.
                if (bag.Timestamp > endTime) bag.Timestamp = endTime;
                // Second phase: groups with equal key values are summed instead of merged by
                // overlap.
                int index = lTotalActivityBags.FindIndex(x =>
                           (!listKeys.Contains("User") || x.Username == bag.Username) &&
                           (!listKeys.Contains("Application") || x.ApplicationID == bag.ApplicationID) &&
                           (!listKeys.Contains("IP") || x.IP == bag.IP) &&
                           (!listKeys.Contains("Interface") || x.Interface == bag.Interface));
                if (index >= 0)
                {
                    // found bag with similars on interval
                    ActivityBag existing = lTotalActivityBags[index];
                    // adjusting duration
                    existing.Timestamp = existing.Timestamp + (bag.Timestamp - bag.Start);
                    MergeNonGroupDataFromBagToBagInList(listKeys, lTotalActivityBags, index, bag);
                }
                else
                {
                    // bag is the first one of it's kind, putting it in the list
                    lTotalActivityBags.Add(bag);
                }
            }

            return lTotalActivityBags;
        }

        /// <summary>
        /// For each field that is not a grouping key, appends the incoming record's distinct values
        /// to the group's value, joined by "&lt;br/&gt;". A value may already hold several joined
        /// parts, so it is split first: a group "u1" merged with "u2&lt;br/&gt;u1" becomes
        /// "u1&lt;br/&gt;u2".
        /// </summary>
        private void MergeNonGroupDataFromBagToBagInList(List<string> listKeys, List<ActivityBag> listBags, int index, ActivityBag bag)
        {
            // An empty key list is the totals case; nothing is appended.
            if (listKeys.Count == 0)
            {
                // do nothing, only applicable for "totals"
            }
            else
            {
                if (listKeys.Contains("User") == false)
                {
                    string[] usernames = bag.Username.Replace("<br/>", "\n").Split('\n');

                    foreach (string username in usernames)
                    {
                        // has bag of found entity not already been merged with this bag?
                        if ((listBags[index].Username + "<br/>").Contains(username + "<br/>") == false)
                        {
                            // let's merge in the non grouped data
                            ActivityBag foundBag = listBags[index];
                            foundBag.Username = foundBag.Username + "<br/>" + username;
                        }
                    }
                }

                if (listKeys.Contains("Application") == false)
                {
                    string[] applicationNames = bag.ApplicationName.Replace("<br/>", "\n").Split('\n');

                    foreach (string applicationName in applicationNames)
                    {
                        if ((listBags[index].ApplicationName + "<br/>").Contains(applicationName + "<br/>") == false)
                        {

                            ActivityBag foundBag = listBags[index];
                            foundBag.ApplicationName = foundBag.ApplicationName + "<br/>" + applicationName;
                        }
                    }
                }

                if (listKeys.Contains("IP") == false)
                {
                    string[] ipAddresses = bag.IP.Replace("<br/>", "\n").Split('\n');

                    foreach (string ipAddress in ipAddresses)
                    {
                        if ((listBags[index].IP + "<br/>").Contains(ipAddress + "<br/>") == false)
                        {

                            ActivityBag foundBag = listBags[index];
                            foundBag.IP = foundBag.IP + "<br/>" + ipAddress;
                        }
                    }
                }

                if (listKeys.Contains("Interface") == false)
                {
                    string[] interfaces = bag.Interface.Replace("<br/>", "\n").Split('\n');

                    foreach (string interfaz in interfaces)
                    {
                        if ((listBags[index].Interface + "<br/>").Contains(interfaz + "<br/>") == false)
                        {

                            ActivityBag foundBag = listBags[index];
                            foundBag.Interface = foundBag.Interface + "<br/>" + interfaz;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a one-based range for the current page. Page index 2 with size 20 starts at 41,
        /// and ends at 41 plus the bound row count minus 1.
        /// </summary>
        private void SetResultsCount(int iTotalCount, GridView gridView)
        {
            if (iTotalCount > 0)
            {
                int startResult = (gridView.PageIndex + 1) * gridView.PageSize - gridView.PageSize + 1;
                int endResult = startResult + gridView.Rows.Count - 1;
                
                lblResultsCount.Text =
                    "Showing results <strong>" +
                    startResult +
                    " - " +
                    endResult +
                    "</strong> of <strong>" +
                    iTotalCount +
                    "</strong>.<br /><br />";
                lblResultsCount.Visible = true;
            }
            else
            {
                lblResultsCount.Visible = false;
                lblResultsCount.Text = string.Empty;
            }
        }

        /// <summary>
        /// Runs the totals form of ApplyGrouping. That leaves at most one record whose
        /// Start-to-Timestamp span is the summed active time.
        /// </summary>
        private void SetDurationTotal(IEnumerable<ActivityBag> activityBags, GridView gv)
        {   
            // refresh total 
            List<ActivityBag> lAllBags = new List<ActivityBag>(ApplyGrouping(activityBags, true));
            if (lAllBags.Count == 0)
            {
                this.lblDurationSum.Visible = false;
            }
            else
            {
                TimeSpan totalTimeUsage = lAllBags[0].Timestamp - lAllBags[0].Start;

                this.lblDurationSum.Visible = true;
                this.lblDurationSum.Text = string.Format("Total active time during the specified period: <strong>{0}</strong>", totalTimeUsage);

                // find percentage of total time span
                DateTime dtStartTime, dtEndTime;
                GetStartAndEndTime(out dtStartTime, out dtEndTime);
                // A percentage is added only when an end bound was given. 45 minutes over a
                // two-hour range gives 37.5%.
                if (dtEndTime < DateTime.MaxValue)
                {
                    // The range comes straight from the text boxes, in local time, while the total
                    // comes from the UTC-based grouping. Both are spans, so the offset does not
                    // change the ratio.
                    double percentageUsage = 100d * totalTimeUsage.Ticks / (dtEndTime - dtStartTime).Ticks;
                    this.lblDurationSum.Text += String.Format(" <strong>({0:0.0}%)</strong>", percentageUsage);
                }

                this.lblDurationSum.Text += ".";
            }
        }

        /// <summary>
        /// Fills each data row from its ActivityBag and adds sort arrows to the header. Record
        /// times are converted back to local time, and the shown duration is clipped to the
        /// requested local range.
        /// </summary>
        protected void gvResults_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow row = e.Row;

            if (row.RowType == DataControlRowType.DataRow)
            {
                ActivityBag bag = row.DataItem as ActivityBag;
                if (bag != null)
                {
                    // The first four cells may hold several "<br/>"-joined values after grouping,
                    // so each part is encoded separately.
                    row.Cells[0].Text = EncodeCellLines(bag.Username);

                    row.Cells[1].Text = EncodeCellLines(bag.ApplicationName);

                    row.Cells[2].Text = EncodeCellLines(bag.IP);

                    row.Cells[3].Text = EncodeCellLines(bag.Interface);

                    DateTime startTime, endTime;
                    GetStartAndEndTime(out startTime, out endTime);


                    // set local variables
                    DateTime dtLocalBagStart = bag.Start.AddMinutes(-TimezoneOffset);
                    DateTime dtLocalBagEnd = bag.Timestamp.AddMinutes(-TimezoneOffset);

                    // True when the record starts inside the range, so its own start is used;
                    // otherwise the range start is used. The flag on the next line works the same
                    // way for the end.
                    bool bPeriodStartedPreviousToSearchRange = (dtLocalBagStart > startTime);
                    bool bPeriodFinishedAfterSearchRange = (dtLocalBagEnd < endTime);

                    DateTime dtStart = bPeriodStartedPreviousToSearchRange ? dtLocalBagStart : startTime;
                    DateTime dtEnd = bPeriodFinishedAfterSearchRange ? dtLocalBagEnd : endTime;
                    // The "yyy" format pads the year to at least three digits, so four-digit years
                    // print normally.
                    row.Cells[4].Text = bag.Start.AddMinutes(-TimezoneOffset).ToString("yyy-MM-dd HH:mm:ss");

                    // Login
                    row.Cells[5].Text = bag.StartIsLogin ? "✓" : "";

                    // Logout
                    row.Cells[6].Text = bag.LoggedOut ? "✓" : "";

                    // Duration
                    row.Cells[7].Text = (dtEnd - dtStart).ToString();

                    // Only ungrouped rows get the clipping notice, which lists each bound that cut
                    // the record, as a tooltip on a small icon.
                    if (this.rblApplyGrouping.SelectedIndex == 0)
                    {
                        string strComment = "";
                        if (!bPeriodStartedPreviousToSearchRange)
                            strComment = "• This active period started before the specified period.\n";
                        if (!bPeriodFinishedAfterSearchRange)
                            strComment += "• This active period lasted longer than the specified period.\n";
                        if (strComment != "")
                        {
                            row.Cells[7].Text += "<img src='../WebControls/Images/ErrorControl/notification_small.png' title='" + strComment + "Showing only duration within the specified period.' height='10px'/>";
                        }
                    }
                }

                // Alternating row classes come from the row index within the current page.
                row.CssClass = (row.RowIndex % 2 == 0 ? "alt1" : "alt2");
            }
            else if (row.RowType == DataControlRowType.Header)
            {
                this.AppendSortSignToHeader(row);
            }

        }

        /// <summary>
        /// HTML-encodes each part of a "&lt;br/&gt;"-joined value but keeps the separators as real
        /// line breaks. A null value stays null.
        /// </summary>
        private static string EncodeCellLines(string value)
        {
            if (value == null)
                return null;
            string[] parts = value.Split(new string[] { "<br/>" }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; ++i)
                parts[i] = HttpUtility.HtmlEncode(parts[i]);
            return string.Join("<br/>", parts);
        }

        /// <summary>
        /// The grid keeps no data between requests, so paging re-runs the whole filter to rebind
        /// the new page.
        /// </summary>
        protected void gvResults_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            gvResults.PageIndex = e.NewPageIndex;
            btnFilter_Click(null, null);
        }

        public void SetError(string strMessage)
        {
            // An empty message hides the label; any other message is shown with two line breaks
            // after it.
            if (strMessage == string.Empty)
            {
                this.pErrorActivityViewer.Visible = false;
                this.pErrorActivityViewer.Text = strMessage;
            }
            else
            {
                this.pErrorActivityViewer.Text = strMessage + "<br /><br />";
                this.pErrorActivityViewer.Visible = true;
            }
        }

        /// <summary>
        /// Exposes the control's WebContext as the view's application context.
        /// </summary>
        public Privitix.ApplicationContext ApplicationContext
        {
            get
            {
                return this.WebContext;
            }
        }

        /// <summary>
        /// Sort key and direction, where 1 is ascending and -1 is descending. The default is newest
        /// start first; gvResults_Sort copies both to ViewState and OnLoaded reads them back on
        /// postback.
        /// </summary>
        string m_strSortBy = "Start";
        int m_iSortDir = -1;
        /// <summary>
        /// Clicking the sorted column flips its arrow and direction. Clicking another column strips
        /// arrows from every header and sorts it ascending. The sort key is the header text without
        /// arrows, so header texts must equal the keys in GetSortComparison.
        /// </summary>
        public void gvResults_Sort(object sender, EventArgs e)
        {
            // Updating sort button
            LinkButton headerLink = sender as LinkButton;
            if (headerLink.Text.Contains("▼"))
            {
                headerLink.Text = headerLink.Text.Replace("▼", "▲");
                this.m_iSortDir = 1;
            }
            else if (headerLink.Text.Contains("▲"))
            {
                headerLink.Text = headerLink.Text.Replace("▲", "▼");
                this.m_iSortDir = -1;
            }
            else
            {
                foreach (TableCell headerCell in this.gvResults.HeaderRow.Cells)
                {
                    // Header cells whose first control is not a LinkButton throw here and are
                    // skipped.
                    try
                    {
                        LinkButton oldHeaderLink = headerCell.Controls[0] as LinkButton;
                        oldHeaderLink.Text = oldHeaderLink.Text.Replace("▼", "").Replace("▲", "");
                    }
                    catch (Exception)
                    {
                    }
                }
                headerLink.Text = headerLink.Text + "▲";
                this.m_iSortDir = 1;
            }
            this.m_strSortBy = headerLink.Text.Replace("▼", "").Replace("▲", "");
            this.ViewState["SortBy"] = this.m_strSortBy;
            this.ViewState["SortDir"] = this.m_iSortDir;
            // Re-filters so the new order is applied on rebinding.
            this.btnFilter_Click(null, null);
        }

        // Returns key used for sorting
        private Comparison<ActivityBag> GetSortComparison()
        {
            Comparison<ActivityBag> selectedComparison = null;

            // Each comparison is multiplied by the direction to reverse the order. For booleans,
            // false sorts before true when ascending.
            if (this.m_strSortBy == "User") selectedComparison = (a, b) => this.m_iSortDir * a.Username.CompareTo(b.Username);
            else if (this.m_strSortBy == "Application") selectedComparison = (a, b) => this.m_iSortDir * a.ApplicationName.CompareTo(b.ApplicationName);
            else if (this.m_strSortBy == "IP") selectedComparison = (a, b) => this.m_iSortDir * a.IP.CompareTo(b.IP);
            else if (this.m_strSortBy == "Interface") selectedComparison = (a, b) => this.m_iSortDir * a.Interface.CompareTo(b.Interface);
            else if (this.m_strSortBy == "Duration") selectedComparison = (a, b) => this.m_iSortDir * (a.Timestamp - a.Start).CompareTo(b.Timestamp - b.Start);
            else if (this.m_strSortBy == "Login") selectedComparison = (a, b) => this.m_iSortDir * a.StartIsLogin.CompareTo(b.StartIsLogin);
            else if (this.m_strSortBy == "Logout") selectedComparison = (a, b) => this.m_iSortDir * a.LoggedOut.CompareTo(b.LoggedOut);
            else return (a, b) => this.m_iSortDir * DateTime.Compare(a.Start, b.Start);

            return (a, b) =>
            {
                int iNaturalOrder = selectedComparison(a, b);
                // Ties are broken by start time, newest first, whatever the chosen direction.
                return (iNaturalOrder != 0) ? iNaturalOrder : DateTime.Compare(b.Start, a.Start);
            };
        }

        /// <summary>
        /// Adds the arrow to the header whose text equals the sort key. Each header cell's first
        /// control must be a LinkButton.
        /// </summary>
        private void AppendSortSignToHeader(GridViewRow headerRow)
        {
            if (!string.IsNullOrEmpty(this.m_strSortBy))
            {
                List<string> columnStringList = new List<string>();
                foreach (TableCell item in headerRow.Cells)
                {
                    columnStringList.Add((item.Controls[0] as LinkButton).Text);
                }
                int iColumnIndex = columnStringList.FindIndex(x => x == this.m_strSortBy);
                if (iColumnIndex >= 0)
                {
                    LinkButton headerLink = headerRow.Cells[iColumnIndex].Controls[0] as LinkButton;
                    headerLink.Text = headerLink.Text + (this.m_iSortDir == 1 ? "▲" : "▼");
                }
            }
        }

        /// <summary>
        /// Turns paging off and re-filters so the grid holds every row, then exports it. Header
        /// arrows are stripped, and check marks in the login and logout columns become "Yes".
        /// </summary>
        protected void btnCsv_Click(object sender, EventArgs e)
        {
            gvResults.AllowPaging = false;

            // refresh data
            this.btnFilter_Click(null, null);
            
            Privitix.Web.GridViewCsvExporter exporter = new Privitix.Web.GridViewCsvExporter();

            // Remove arrow sign from all columns
            for (int i = 0; i < gvResults.HeaderRow.Cells.Count; ++i)
            {
                // One getter per header column removes the sort arrows from the exported header
                // text.
                exporter.SetHeaderTextGetter(i, (TableCell cell) => ((LinkButton)cell.Controls[0]).Text.Replace("▲", "").Replace("▼", ""));
            }

            // replace checkmarks with "Yes"
            Privitix.Web.GetCellTextHandler replaceAscii = (TableCell cell) => cell.Text.Replace("✓", "Yes");
            exporter.SetItemTextGetter(5, replaceAscii);
            exporter.SetItemTextGetter(6, replaceAscii);

            exporter.Export(gvResults, "Activity", Response);
        }
    
    }
}
