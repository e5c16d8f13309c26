#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;

using Privitix.Reflection;
using Privitix.Localization;
using Privitix.DAO;

using WelmeRel.WebControls.Overview;
using WelmeRel.Online.Reporting;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory.Email;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;


using Privitix.Web.UI;
using Privitix.Directory;
using WelmeRel.Online.Directory.Security;
using Privitix.Directory.Security;
using Privitix.Message;
using Privitix.Nmea;
using System.Globalization;
using WelmeRel.Reporting.v3;


#endregion Using Directives

namespace WelmeRel.Reporting.Web.v3.Controls
{
    [Loadable(Installable = false, Description = "Report Overview.")]
    public class ReportOverview : OverviewProvider
    {
        #region Controls
        protected Repeater repeater_partOf;
        protected Repeater repeater_canView;
        protected MultiView multiView_email;
        protected System.Web.UI.WebControls.View view_email_noconfig;
        protected System.Web.UI.WebControls.View view_email_nodevice;
        protected System.Web.UI.WebControls.View view_email_repeater;
        protected Repeater repeater_emailFrom;
        #endregion Controls

        private Dictionary<int, Privitix.Directory.Security.RoleTag[]> m_usersRoles = new Dictionary<int, Privitix.Directory.Security.RoleTag[]>();

        #region ConfigState enum
        protected enum ConfigState
        {
            NOCONFIG, NODEVICE, OK
        };
        #endregion

        #region Constructor
        public ReportOverview()
            : base()
        {
        }
        #endregion

        #region Public Properties
        public override string VirtualASCXFilePath
        {
            get
            {
                return "~/Reporting/Controls/ReportOverview.ascx";
            }
        }

        public override int LoadOrder
        {
            get
            {
                return 70;
            }
        }
        #endregion Public Properties

        #region Public Methods

        public override bool HasAccess(Privitix.Directory.Session session)
        {
            return session.CheckApplicationPrivilege("_CreateReport");
        }
        #endregion

        #region Protected fields

        #region Query Email Queue Interval
        /// <summary>
        /// Interval in days to fetch email notifications for
        /// </summary>
        protected readonly int QueueQueryInterval = 7;
        #endregion Query Email Queue Interval

        #region Email Notifications

        private Dictionary<int, List<NotificationStatus>> m_emailNotificationsByReport = null;


        #endregion Email Notifications
        #region private Tag Fields

        private Dictionary<int, UserTag> m_tags = null;
        protected UserTag m_AllTag = null;
        protected UserTag m_MeTag = null;

        #endregion private Tag Fields
        #region Read Access Fields

        private Dictionary<int, UserTag> m_readDataTags = null;
        private Dictionary<int, bool> m_readDataUsers = null;

        #endregion Read Access Fields

        #endregion Protected Fields

        #region Functions

        #region Get Reports

        /// <summary>
        /// Populates the reports repeaters
        /// </summary>
        protected override void CreateContent()
        {
            //List of reports where the user is included through the report's tag or user parameters
            List<ReportDetail> partOfEmailReports = new List<ReportDetail>();
            //List of email reports the user can access and use
            List<ReportDetail> canViewEmailReports = new List<ReportDetail>();
            //List of email reports the user can access, use and send
            List<ReportDetail> useableEmailReports = new List<ReportDetail>();
            // Reports are filtered twice: the first check uses the session user, the later one
            // uses UserID, and the two lists are built from different gates.
            ReportReader rr = new ReportReader();
            //get the reports for this application
            List<Report> reports = new List<Report>(rr.GetByApplication(ApplicationID));
            foreach (Report r in reports)
            {
                // Reports the session user cannot view are skipped entirely and appear in none of
                // the three lists.
                if (!CheckAccessForUser(this.WebContext.Session.UserID, "_ViewReport", r.ID))
                    continue;
                //get the parameters for this report
                ParameterValues pv =r.GetParameters().WithParameterType(r);
                //get the tags used to create this report
                List<UserTag> reportTags = TagResolver(pv.GetTagsFromTagParameters());
                //get the users used to create this report
                List<int> reportUsers = pv.GetUsersFromUserParameters();

                //check if visible parameters exist with the type "tags"
                bool tagsEditable = r.Options.ShowParameters && VisibleParameterExists("tags",pv);
                //check if visible parameters exist with the type "users"
                bool usersEditable = r.Options.ShowParameters && VisibleParameterExists("users",pv);

                //find all tags in the report parameters that contain the user
                List<UserTag> matchingTags = new List<UserTag>();
                // Tags are resolved through the application's tag table, so tag IDs in the
                // parameters that are not in that table are silently dropped here.
                foreach (UserTag t in reportTags)
                    if (t.UsersIDs.Contains(UserID))
                        matchingTags.Add(t);

                //check if the user is among the users in the report parameters
                bool userMatch = reportUsers.Contains(UserID);

                //if we match on anything, add to the "part of" list
                if (userMatch || matchingTags.Count>0)
                    partOfEmailReports.Add(new ReportDetail(r, matchingTags, userMatch, tagsEditable, usersEditable));

                //stop here if the user doesn't have read access
                if (!HasReadAccess())
                    continue;

                //check that the user have at least read access for the report
                bool userHasAccessToReport = CheckAccessForUser(UserID, "_ViewReport", r.ID);
                // Role tags are cached per user ID in m_usersRoles, so repeating this check for
                // the same user across reports costs one role lookup in total.
                if (!userHasAccessToReport)
                    continue;

                bool userInRecipientList = false;

                // Recipient lookup only happens when email is configured and the user owns an
                // email device; otherwise userInRecipientList stays false and useableEmailReports
                // stays empty.
                if (EmailState == ConfigState.OK)
                {
                    //find out if the user is among the recipients
                    List<UserTag> recipientTags = TagResolver(r.GetRecipients());
                    foreach (UserTag t in recipientTags)
                        if (t.UsersIDs.Contains(UserID))
                        {
                            userInRecipientList = true;
                            break;
                        }
                }

                //find the available tags made available in the read data matrix
                List<UserTag> allowedReportTags = new List<UserTag>();
                foreach (UserTag t in reportTags)
                {
                    // When the user can read the All tag, every report tag passes; otherwise each
                    // tag needs its own read-data grant.
                    if ((_AllTag != null && HasReadAccessOnTag(_AllTag.ID)) || HasReadAccessOnTag(t.ID))
                        allowedReportTags.Add(t);
                }
                // Sorted by name, ignoring case and culture, so the rendered tag list order does
                // not depend on the report parameter order.
                allowedReportTags.Sort(delegate(UserTag a, UserTag b) { return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });

                //find the users made available through the read data matrix
                bool bFoundUserReadAccess = false;
                // One readable user is enough to mark the report as matching in its user list; the
                // loop stops at the first hit.
                foreach (int id in reportUsers)
                    if (HasReadAccessOnUser(id))
                    {
                        bFoundUserReadAccess = true;
                        break;
                    }

                if ((userHasAccessToReport) && (bFoundUserReadAccess || allowedReportTags.Count > 0))
                    canViewEmailReports.Add(new ReportDetail(r, allowedReportTags, bFoundUserReadAccess, tagsEditable, usersEditable));

                // A report that fails the read-data check is left out of the emailed list even
                // when the user is a recipient.
                if (userHasAccessToReport & userInRecipientList && (bFoundUserReadAccess || allowedReportTags.Count > 0))
                    useableEmailReports.Add(new ReportDetail(r, allowedReportTags, bFoundUserReadAccess, tagsEditable, usersEditable, m_GetLastEmailNotificationsForUser(r.ID)));
            }

            repeater_partOf.DataSource = partOfEmailReports;
            repeater_partOf.DataBind();

            repeater_canView.DataSource = canViewEmailReports;
            repeater_canView.DataBind();

            // The ConfigState values NOCONFIG, NODEVICE and OK (0, 1, 2) are used directly as view
            // indexes. Their order must match view_email_noconfig, view_email_nodevice and
            // view_email_repeater in the markup.
            multiView_email.ActiveViewIndex = (int)EmailState;
            if (EmailState == ConfigState.OK)
            {
                // The emailed repeater is only bound in the OK view, since the other views do not
                // show it.
                repeater_emailFrom.DataSource = useableEmailReports;
                repeater_emailFrom.DataBind();
            }
        }

        /// <summary>
        /// Check whether a user has access to do something to an object
        /// </summary>
        /// <param name="iUserID"></param>
        /// <param name="strPrivName"></param>
        /// <param name="iObjID"></param>
        /// <returns></returns>
        protected bool CheckAccessForUser(int iUserID, string strPrivName, int iObjID)
        {
            Privitix.Directory.Security.RoleTag[] roleTags;
            // Cache miss: the role tags are loaded once for this user and application and kept for
            // the rest of the request.
            if (!m_usersRoles.TryGetValue(iUserID, out roleTags))
            {
                roleTags = RoleTagStore.GetInstance().Get(iUserID, ApplicationID);
                m_usersRoles.Add(iUserID, roleTags);
            }
            return PrivilegeManager.AccessController.CheckAccess(roleTags, iUserID, strPrivName, iObjID);
        }


        /// <summary>
        /// checks whether any visible parameters of the given type exist among the parameters
        /// </summary>
        /// <param name="type">The parameter type (ex. "tags", "users")</param>
        /// <param name="parameters">List of report parameters</param>
        /// <returns></returns>
        protected bool VisibleParameterExists(string type, ParameterValues parameters)
        {
            bool bReturnValue = false;
            // Returns at the first visible parameter of the type; no parameters of that type gives
            // false.
            foreach (ReportParameter param in parameters.GetParameterByType(type))
            {
                if (param.Visible)
                {
                    bReturnValue = true;
                    break;
                }
            }
            return bReturnValue;
        }
        #endregion Get Reports
        #region Email Notifications
        #region Collect email notifications

        /// <summary>
        /// Collects email notifications from a range of days from the command queue and
        /// returns a list containing the email notifications for the given report
        /// </summary>
        /// <returns></returns>
        private List<ReportOverview.NotificationStatus> m_GetLastEmailNotificationsForUser(int iReportID)
        {
            // The command queue is read once per control instance. Later calls for other reports
            // use the grouped dictionary.
            if (m_emailNotificationsByReport == null)
            {
                m_emailNotificationsByReport = new Dictionary<int, List<NotificationStatus>>();

                CmdQueueItemReader queueReader = new CmdQueueItemReader();

                //get the command queue items for the last x days for the user, and specified instruction type
                IEnumerable<CmdQueueItemBag> queueItems = queueReader.GetQueueList(System.DateTime.Now.AddDays(-1 * QueueQueryInterval), DateTime.MaxValue, (List<DeliveryStatus>)null, (string)null, "_SendEmailReport");

                //run through the queue items and find matching report ids
                foreach (CmdQueueItemBag queueItem in queueItems)
                {
                    //skip mails that were sent to a device of someone else than this user
                    //i.e. skip mails that were NOT sent to any of the tags that this user owns
                    //(this can only happen if there are several users that subscribes to the same report, i.e. other tags)
                    if (queueItem.ClientUserID != this.UserID)
                        continue;

                    // Each queue item costs one command-argument lookup to find its report.
                    int reportID = m_ResolveReportID(queueItem);

                    // Items without a resolvable report ID (0) are ignored rather than grouped.
                    if (reportID > 0)
                    {
                        List<NotificationStatus> notifications = null;
                        if (!m_emailNotificationsByReport.TryGetValue(reportID, out notifications))
                        {
                            notifications = new List<NotificationStatus>();
                            m_emailNotificationsByReport.Add(reportID, notifications);
                        }

                        notifications.Add(new NotificationStatus(queueItem.DeliveryStatus, queueItem.TimestampQueued, queueItem.TimestampDelivered));
                    }
                }
            }

            //if no notifications were found for the report, return an empty list
            List<NotificationStatus> returnValue = null;
            // Reports with no notifications get a new empty list, so callers never receive null.
            if (!m_emailNotificationsByReport.TryGetValue(iReportID, out returnValue))
                returnValue = new List<NotificationStatus>();

            return returnValue;
        }

        /// <summary>
        /// Gets the report id from a 'send email report' command queue item
        /// </summary>
        /// <param name="queueItem"></param>
        /// <returns>The id of the report, or 0 if id not found</returns>
        private int m_ResolveReportID(CmdQueueItemBag queueItem)
        {
            //find the report id in the command args
            CmdArgCollection cmdArgs = new CmdArgCollection();
            IEnumerable<Privitix.Nmea.Sentence> messages = cmdArgs.LoadByCmdQueueItemID(queueItem.ID);
            foreach (Privitix.Nmea.Sentence message in messages)
            {
                // The value is read from the field after the name, so index 0 is treated as not
                // found along with negative results.
                int index = message.FindField("ReportID");

                if (index > 0)
                {
                    try
                    {
                        // A value that cannot be converted falls through to the next sentence, and
                        // finally to 0.
                        return Convert.ToInt32(message.GetField(index + 1));
                    }
                    catch (Exception) { }
                }
            }

            //no report ID was found
            return 0;
        }
        #endregion Collect email notifications
        #endregion Email notifications
        #region Tag Fields

        public Dictionary<int, UserTag> Tags
        {
            get
            {
                // All three tag accessors trigger the one-time load, so _AllTag and _MeTag stay
                // null until something reads them. They also stay null if the application has no
                // tag of that kind.
                m_initTags();
                return m_tags;
            }
        }

        protected UserTag _AllTag
        {
            get
            {
                m_initTags();
                return m_AllTag;
            }
        }

        protected UserTag _MeTag
        {
            get
            {
                m_initTags();
                return m_MeTag;
            }
        }

        protected List<UserTag> TagResolver(IEnumerable<int> tagIDs)
        {
            List<UserTag> returnValue = new List<UserTag>();
            //loops through the tag ids and add them to the list of tags
            foreach (int id in tagIDs)
            {
                UserTag tag;
                // Unknown IDs are skipped, so the result can be shorter than the input, and
                // duplicate IDs give duplicate entries.
                if (Tags.TryGetValue(id, out tag))
                    returnValue.Add(tag);
            }

            return returnValue;

        }

        protected void m_initTags()
        {
            if (m_tags == null)
            {
                m_tags = new Dictionary<int, UserTag>();

                UserTagReader utReader = new UserTagReader();
                foreach ( UserTag currentTag in utReader.GetByApplication (this.ApplicationID, true))
                {
                    // Dictionary.Add throws if the reader returns the same tag ID twice.
                    m_tags.Add(currentTag.ID, currentTag);
                    // If several tags share a kind, the last one read wins.
                    if (currentTag.Kind == UserTagKind.All)
                        m_AllTag = currentTag;
                    if (currentTag.Kind == UserTagKind.Me)
                        m_MeTag = currentTag;
                }
            }
        }
        #endregion Tag Fields

        #region Read Data Access
        private void m_initReadDataTags()
        {
            if (m_readDataTags == null)
            {
                m_readDataTags = new Dictionary<int, UserTag>();

                PrivilegeManager pm = new PrivilegeManager();

                // Read-data tags pass through TagResolver, so grants on tags absent from the
                // application's tag table are dropped.
                foreach (UserTag tag in TagResolver(pm.LoadTagAccessForUser(ApplicationID, UserID)))
                    m_readDataTags.Add(tag.ID, tag);
            }
        }

        protected Dictionary<int, UserTag>.ValueCollection GetReadDataTags()
        {
            m_initReadDataTags();
            return m_readDataTags.Values;
        }

        protected bool HasReadAccessOnTag(int tagId)
        {
            m_initReadDataTags();
            // Keyed by tag ID only; HasReadAccess means at least one granted tag exists.
            return m_readDataTags.ContainsKey(tagId);
        }

        protected bool HasReadAccess()
        {
            m_initReadDataTags();
            return m_readDataTags.Count > 0;
        }

        private void m_initReadDataUsers()
        {
            if (m_readDataUsers == null)
            {
                m_readDataUsers = new Dictionary<int, bool>();

                PrivilegeManager pm = new PrivilegeManager();

                // Dictionary.Add throws if the same user ID is granted twice.
                foreach (int iUserId in pm.LoadUserAccessForUser(ApplicationID, UserID))
                    m_readDataUsers.Add(iUserId, true);
            }
        }


        protected bool HasReadAccessOnUser(int iUserId)
        {
            m_initReadDataUsers();
            return m_readDataUsers.ContainsKey(iUserId);
        }

        #endregion Read Data Access


        protected void ReportNotificationsRepeater_DataBound(object sender, RepeaterItemEventArgs e)
        {
            Repeater notifications = e.Item.FindControl("repeater_lastNotifications") as Repeater;

            // Items without the nested repeater are left alone, so the handler can be shared by
            // repeaters that do not show notifications.
            if (notifications != null)
            {
                notifications.DataSource = ((ReportDetail)e.Item.DataItem).Notifications;
                notifications.DataBind();
            }
        }

        protected string GetLink(Report report)
        {
            if (CheckAccess("_CreateReport"))
            {
                string pageurl = ResolveUrl("~/Reporting/Create.aspx");
                // The report name is HTML-encoded; the query string is built with doubled braces,
                // so the ID and DefID are enclosed in literal braces.
                return "<a href=\"" + pageurl 
                    + String.Format("?rpt={{ID:{0},DefID:{1}}}",
                    report.ID, report.ReportDefinitionID) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(report.Name) + "</a>";

            }
            else
                return HttpUtility.HtmlEncode(report.Name);
        }

        /// <summary>
        /// Produces a comma separated list of links to the given tags,
        /// or nothing if list is empty
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        protected string ProduceTagList(List<UserTag> tags)
        {
            StringBuilder returnValue = new StringBuilder();
            foreach (UserTag tag in tags)
            {
                returnValue.Append(GetLink(tag));
                returnValue.Append(", ");
            }

            // Removes the trailing ", " after the last link; an empty list yields an empty string.
            if (returnValue.Length >= 2)
                returnValue.Length-=2;

            return returnValue.ToString();
        }

        protected string RenderNotificationIcon(DeliveryStatus deliveryStatus)
        {
            string imageFile;
            switch (deliveryStatus)
            {
                case DeliveryStatus.Delivered:
                    imageFile = "icon_green.png";
                    break;
                case DeliveryStatus.Queued:
                case DeliveryStatus.Pending:
                    imageFile = "icon_yellow.png";
                    break;
                // Any status other than delivered, queued or pending shows red.
                default:
                    imageFile = "icon_red.png";
                    break;
            }
            return string.Format("<img src=\"{0}\"></img>", ResolveUrl("~/Reporting/images/overview/") + imageFile);
        }
        #endregion Functions


        #region Time Zone Conversion

        private Privitix.Localization.TimeZone m_timeZone = null;

        private CultureInfo m_cultureInfo = null;

        protected string LocalizeDate(DateTime dt)
        {
            // The time zone and culture are read from the current session once and reused for
            // every date on the page.
            if (m_timeZone == null)
                m_timeZone = Privitix.Directory.Session.CurrentSession.Locale.TimeZone;

            if (m_cultureInfo == null)
                m_cultureInfo = Privitix.Directory.Session.CurrentSession.Locale.CultureInfo;

            return m_timeZone.ToLocalTime(dt).ToString(m_cultureInfo);
        }

        #endregion Time Zone Conversion

        #region NotificationStatus class

        public class NotificationStatus
        {
            public DateTime TimeQueued { get; private set; }
            public DateTime TimeDelivered { get; private set; }
            public DeliveryStatus Status { get; private set; }

            public NotificationStatus(DeliveryStatus status, DateTime timeQueued, DateTime timeDelivered)
            {
                this.Status = status;
                this.TimeQueued = timeQueued;
                this.TimeDelivered = timeDelivered;
            }
        }
        #endregion NotificationStatus class

        #region ReportDetail class

        protected class ReportDetail
        {
            public Report WhichReport { get; private set; }
            public List<UserTag> TagList { get; private set; }
            public bool MatchInUserList {get;private set;}
            public bool EditableTags { get; private set; }
            public bool EditableUsers { get; private set; }
            public List<NotificationStatus> Notifications { get; private set; }

            public ReportDetail(Report report, List<UserTag> tagList, bool bMatchInUserList)
            {
                this.WhichReport = report;
                this.TagList = tagList;
                this.MatchInUserList = bMatchInUserList;
                this.EditableUsers = false;
                this.EditableTags = false;
                
                // Every constructor leaves Notifications non-null, so the nested repeater can bind
                // without checks.
                this.Notifications = new List<ReportOverview.NotificationStatus>();
            }

            public ReportDetail(Report report, List<UserTag> tagList, bool bMatchInUserList, bool bEditableTags, bool bEditableUsers)
                : this(report, tagList, bMatchInUserList)
            {
                this.EditableTags = bEditableTags;
                this.EditableUsers = bEditableUsers;
            }

            public ReportDetail(Report report, List<UserTag> tagList, bool bMatchInUserList, bool bEditableTags, bool bEditableUsers, List<NotificationStatus> notifications)
                : this(report, tagList, bMatchInUserList, bEditableTags, bEditableUsers)
            {
                // The entries are copied into this object's own list instead of keeping the passed
                // list.
                this.Notifications.AddRange(notifications);
            }
        }
        #endregion ReportDetail class

        #region EmailState property

        private ConfigState? m_emailState = null;

        /// <summary>
        /// Resolves whether email is configured, and if so,
        /// if the current user has email devices configured
        /// </summary>
        protected ConfigState EmailState
        {
            get
            {
                // Computed on first use and cached for the lifetime of the control.
                if (!m_emailState.HasValue)
                    m_emailState = GetEmailState();

                return m_emailState.Value;
            }
        }

        /// <summary>
        /// Determines if email notification is set up correctly
        /// and if the user has any email devices configured
        /// </summary>
        /// <returns></returns>
        private ConfigState GetEmailState()
        {
            if (!ProviderManager.IsEmailConfigured())
                return ConfigState.NOCONFIG;

            //get the email device definition
            DeviceDefinition emailDef = new EmailDeviceDefinition();
            emailDef.Load();

            DeviceReader deviceReader = new DeviceReader();
            //there's at least one device connected to the user that is an email device
            foreach (DeviceBag currentDevice in deviceReader.GetByOwnerID(UserID))
            {
                // A single device of the email definition is enough for OK; a user with no devices
                // gets NODEVICE.
                if ((currentDevice.DeviceDefinitionID == emailDef.ID))
                {
                    return ConfigState.OK;
                }
            }
            return ConfigState.NODEVICE;

        }
        #endregion EmailState property
    }
}
