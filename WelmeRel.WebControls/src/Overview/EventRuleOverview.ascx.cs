/*
 * Builds a per-user overview of the application's live event rules, split into four lists. The
 * lists are the rules the user is part of, the rules whose tags the user can read, and the rules
 * with email or SMS notifications addressed to the user. CreateContent drives everything: it walks
 * the sorted live rules and pulls tags, read-data tags, devices, active events and queued
 * notifications through lazily filled per-instance caches, then binds the repeaters. Tag access
 * per rule is computed in GetAccessForRule and stored as
 * TagAccessCollection/TagAccess/AccessSource objects, which the nested repeater handlers and the
 * render helpers turn into markup. All caches are filled on first use and never cleared, so each
 * instance reflects the data as it was read during that one request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Message;
using Privitix.Reflection;
using GG = WelmeRel.Online;
using WelmeRel.Online.Event;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Email;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;

namespace WelmeRel.WebControls.Overview
{
    [Loadable(Description="Event Rule Overview.",
				Installable=false)]
    public class EventRuleOverview : OverviewProvider
    {
        /// <summary>
        /// Top-level repeaters filled in CreateContent; their items expose nested repeaters that
        /// are bound in the ItemDataBound handlers further down.
        /// </summary>
        protected Repeater repeater_partOf;
        protected Repeater repeater_alarmsFrom;
        
        /// <summary>
        /// Shows one of three views, picked by casting EmailState to int, so the enum order
        /// NOCONFIG, NODEVICE, OK must match the view order.
        /// </summary>
        protected MultiView multiView_email;
        protected System.Web.UI.WebControls.View view_email_noconfig;
        protected System.Web.UI.WebControls.View view_email_nodevice;
        protected System.Web.UI.WebControls.View view_email_repeater;
        protected Repeater repeater_emailFrom;

        /// <summary>
        /// Same three-view arrangement as the email MultiView, driven by SmsState.
        /// </summary>
        protected MultiView multiView_sms;
        protected System.Web.UI.WebControls.View view_sms_noconfig;
        protected System.Web.UI.WebControls.View view_sms_nodevice;
        protected System.Web.UI.WebControls.View view_sms_repeater;
        protected Repeater repeater_smsFrom;

        /// <summary>
        /// Its numeric values 0, 1 and 2 serve directly as MultiView.ActiveViewIndex, so reordering
        /// the members changes which view is shown.
        /// </summary>
        protected enum ConfigState
        {
            NOCONFIG,
            NODEVICE,
            OK
        }
        
        protected readonly int QueueQueryInterval = 7; // Defines the number of days to look back in the queue when calculating the Notification Status of an active Event/Alarm rule.

        /// <summary>
        /// Notification history for the current user over the last QueueQueryInterval days, keyed
        /// by message template ID; null means not loaded yet.
        /// </summary>
        private Dictionary<int, List<NotificationStatus>> m_emailNotificationsByMsgTemplate = null;
        private Dictionary<int, List<NotificationStatus>> m_smsNotificationsByMsgTemplate = null;
        /// <summary>
        /// Every tag of the application, keyed by ID, filled by m_initTags, which also sets
        /// m_AllTag and m_MeTag from tags of kind All and Me.
        /// </summary>
        private Dictionary<int, UserTag> m_tags = null;
        protected UserTag m_AllTag = null;
        protected UserTag m_MeTag = null;
        /// <summary>
        /// Tags returned for the current user, used by PartOf to decide which rule tags contain the
        /// user.
        /// </summary>
        private Dictionary<int, UserTag> m_userTags = null;
        /// <summary>
        /// Tags the user holds read-data access on, resolved through Tags so IDs unknown to the
        /// application are dropped.
        /// </summary>
        private Dictionary<int, UserTag> m_readDataTags = null;
        protected List<DeviceBag> m_userdevices = null;
        /// <summary>
        /// Nullable so that null marks "not computed"; the SmsState and EmailState getters compute
        /// each value once.
        /// </summary>
        private ConfigState? m_smsState = null;
        private ConfigState? m_emailState = null;
        /// <summary>
        /// IDs of rules with currently active events for the user, loaded once by
        /// GetCurrentlyActiveEvents.
        /// </summary>
        private List<int> m_currentlyActiveEvents = null;

        /// <summary>
        /// Access results per rule ID; every rule without tags shares key -1 because its access
        /// depends only on the user's read-data tags, not on the rule.
        /// </summary>
        private Dictionary<int, TagAccessCollection> m_cachedAccessData = new Dictionary<int,TagAccessCollection>();

        
        public override string VirtualASCXFilePath
        {
            get 
            { 
                return "~/WebControls/Overview/EventRuleOverview.ascx"; 
            }
        }

        public override int LoadOrder
        {
            get { return 60; }
        }

        /// <summary>
        /// Grants the overview to every session; what is listed is narrowed per rule inside
        /// CreateContent.
        /// </summary>
        public override bool HasAccess(Privitix.Directory.Session session)
        {
            return true;
        }

        /// <summary>
        /// Walks every live rule once, in name order, adding it to up to four lists, then binds
        /// them. The PartOf list is filled before the read-access check, so it appears even for
        /// users without read-data tags. The access and notification lists need read access and at
        /// least one TagAccess element for the rule.
        /// </summary>
        protected override void CreateContent()
        {
            EventExpressionEvaluatorReader rdr = new EventExpressionEvaluatorReader();
            List<EventExpressionEvaluator> rulesInApp = new List<EventExpressionEvaluator>(rdr.GetByApplication(ApplicationID));
            
            // Sort the rules alphabetically
            rulesInApp.Sort(delegate(EventExpressionEvaluator a, EventExpressionEvaluator b)
            {
                return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
            });

            List<PartOf> partOfRules = new List<PartOf>();
            List<EventRuleAccess> rules = new List<EventRuleAccess>();
            List<EventRuleNotifications> emailTable = new List<EventRuleNotifications>();
            List<EventRuleAccess> smsTable = new List<EventRuleAccess>();

            foreach (EventExpressionEvaluator rule in rulesInApp)
            {
                if (!rule.ShouldRunLive(-1))
                    continue;   // Don't show rules that are not configured to run in live mode

                // PartOf looks up UserTags and the active-event list, so the first rule triggers
                // those loads.
                PartOf partOf = new PartOf(rule, this);
                if (partOf.RuleContainsUser)
                    partOfRules.Add(partOf);
                
                if (!HasReadAccess()) continue; // Notifications are only shown when the user has read access on some tag

                EventRuleNotifications emailEventRule = null;
                EventRuleNotifications smsEventRule = null;
                // Computed or taken from cache; rules with no tags reuse the same result after the
                // first one.
                TagAccessCollection tagAccessData = GetAccessForRule(rule);
                // No readable tag path to this rule, so it is left out of the access, email and
                // SMS lists alike.
                if (tagAccessData.Elements.Count == 0)
                    continue;
                rules.Add(new EventRuleAccess(rule, tagAccessData));

                // Build a list of all notifications for the user (in the list of notifications we have no information about which user associated with it!)
                foreach (Notifier notifier in rule.Notifiers)
                {
                    // Build a list of notification from each email notifier associated with a rule
                    if (EmailState == ConfigState.OK && notifier is EmailNotifier)
                    {
                        EmailNotifier emailNotifier = (EmailNotifier)notifier;

                        // Make sure the user is in the tag(s) the notification delivery recipient(s) are bound to
                        if (IsUserInTags(UserID, TagResolver(emailNotifier.RecipiantTags)))
                        {
                            if (emailEventRule == null)   // Don't create a list entry for Email information until we know there is something to show (i.e. not only an SMS notification exists)
                            {
                                emailEventRule = new EventRuleNotifications(rule, tagAccessData);
                                emailTable.Add(emailEventRule);
                            }
                            // Several email notifiers on one rule add to the same entry, so its
                            // Notifications list accumulates the history of every matching
                            // notifier.
                            emailEventRule.Notifications.AddRange(m_GetLastEmailNotifications(emailNotifier));
                        }
                    }
                    // Build a list of notification from each SMS notifier associated with a rule
                    else if (SmsState == ConfigState.OK && notifier is GG.Notification.Sms.SmsNotifier)
                    {
                        // Mirrors the email branch; a notifier that is neither email nor SMS, or
                        // whose channel is not in the OK state, is ignored.
                        GG.Notification.Sms.SmsNotifier smsNotifier = (GG.Notification.Sms.SmsNotifier)notifier;

                        // Make sure the user is in the tag(s) the notification delivery recipient(s) are bound to
                        if (IsUserInTags(UserID, TagResolver(smsNotifier.RecipiantTags)))
                        {
                            if (smsEventRule == null)     // Don't create a list entry for SMS information until we know there is something to show (i.e. not only an Email notification exists)
                            {
                                smsEventRule = new EventRuleNotifications(rule, tagAccessData);
                                smsTable.Add(smsEventRule);
                            }
                            smsEventRule.Notifications.AddRange(m_GetLastSmsNotifications(smsNotifier));
                        }
                    }
                }                
            }

            // Bound for every user, whether or not they have read access.
            repeater_partOf.DataSource = partOfRules;
            repeater_partOf.DataBind();

            // The list bound here holds each live rule that gives the user visible tag access.
            repeater_alarmsFrom.DataSource = rules;
            repeater_alarmsFrom.DataBind();

            // Shows the no-config, no-device or list view; the email repeater is bound only in the
            // OK state, so the other views never need notification data.
            multiView_email.ActiveViewIndex = (int)EmailState;
            if (EmailState == ConfigState.OK)
            {
                repeater_emailFrom.DataSource = emailTable;
                repeater_emailFrom.DataBind();
            }

            multiView_sms.ActiveViewIndex = (int)SmsState;
            if (SmsState == ConfigState.OK)
            {
                repeater_smsFrom.DataSource = smsTable;
                repeater_smsFrom.DataBind();
            }
        }
        
        /// <summary>
        /// Reads the email queue once per instance and groups this user's items by template ID.
        /// Example: with QueueQueryInterval 7 the query covers now minus 7 days up to
        /// DateTime.MaxValue, all delivery statuses. The user filter is applied here in memory, not
        /// in the query.
        /// </summary>
        private Dictionary<int, List<NotificationStatus>> m_GetLastEmailNotificationsForUser()
        {
            if (m_emailNotificationsByMsgTemplate == null)
            {
                // This function reads all the notifications for the user from the db, and putting them into a Dictionary indexed by the message template ID used.
                m_emailNotificationsByMsgTemplate = new Dictionary<int, List<NotificationStatus>>();
                CmdQueueItemReader rdr = new CmdQueueItemReader();
                foreach (CmdQueueItemBag cmd in rdr.GetQueueList(DateTime.Now.AddDays(-1 * QueueQueryInterval) /* From datetime (one week behind)*/, DateTime.MaxValue /* TO datetime*/, null /* List<DeliveryStatus>*/, null /* Database ID (string) */, "_EmailNotification" /* Command name */))
                {
                    // Is this queue item assigned to the user we're interested in?
                    if (cmd.ClientUserID != UserID)
                        continue;   // No, skip this item

                    // Each queue item costs a separate argument lookup; items whose template ID
                    // cannot be read, or is zero or negative, are dropped.
                    int? templateID = m_ResolveTemplateID(cmd);
                    if (templateID != null && templateID > 0)
                    {
                        List<NotificationStatus> listStatus = null;
                        if (!m_emailNotificationsByMsgTemplate.TryGetValue((int)templateID, out listStatus))
                        {
                            listStatus = new List<NotificationStatus>();
                            m_emailNotificationsByMsgTemplate.Add((int)templateID, listStatus);
                        }
                        // Entries keep the queue order returned by the reader; no sorting happens
                        // here.
                        listStatus.Add(new NotificationStatus(cmd.DeliveryStatus, cmd.TimestampQueued, cmd.TimestampDelivered));
                    }
                }
            }
            return m_emailNotificationsByMsgTemplate;
        }

        /// <summary>
        /// Maps the notifier to its message template and returns the cached history for that
        /// template ID. A miss returns a fresh empty list, and a hit returns the list held in the
        /// cache, which the caller copies with AddRange.
        /// </summary>
        private List<NotificationStatus> m_GetLastEmailNotifications(Notifier notifier)
        {
            MessageTemplateReader msgTempRdr = new MessageTemplateReader();
            MessageTemplate messageTemplate = msgTempRdr.GetByNotifierID(notifier.ID);
            List<NotificationStatus> returnList = null;
            if (!m_GetLastEmailNotificationsForUser().TryGetValue(messageTemplate.ID, out returnList))
                returnList = new List<NotificationStatus>();

            return returnList;
        }

        /// <summary>
        /// Same grouping as the email loader, but over queue items of the SMS notification command,
        /// with its own cache.
        /// </summary>
        private Dictionary<int, List<NotificationStatus>> m_GetLastSmsNotificationsForUser()
        {
            if (m_smsNotificationsByMsgTemplate == null)
            {
                // This function reads all the notifications for the user from the db, and putting them into a Dictionary indexed by the message template ID used.
                m_smsNotificationsByMsgTemplate = new Dictionary<int, List<NotificationStatus>>();
                CmdQueueItemReader rdr = new CmdQueueItemReader();
                foreach (CmdQueueItemBag cmd in rdr.GetQueueList(DateTime.Now.AddDays(-1 * QueueQueryInterval) /* From datetime (one week behind)*/, DateTime.MaxValue /* TO datetime*/, null /* List<DeliveryStatus>*/, null /* Database ID (string) */, "_SmsNotification" /* Command name */))
                {
                    // Is this queue item assigned to the user we're interested in?
                    if (cmd.ClientUserID != UserID)
                        continue;   // No, skip this item

                    int? templateID = m_ResolveTemplateID(cmd);
                    if (templateID != null && templateID > 0)
                    {
                        List<NotificationStatus> listStatus = null;
                        if (!m_smsNotificationsByMsgTemplate.TryGetValue((int)templateID, out listStatus))
                        {
                            listStatus = new List<NotificationStatus>();
                            m_smsNotificationsByMsgTemplate.Add((int)templateID, listStatus);
                        }
                        listStatus.Add(new NotificationStatus(cmd.DeliveryStatus, cmd.TimestampQueued, cmd.TimestampDelivered));
                    }
                }
            }
            return m_smsNotificationsByMsgTemplate;
        }

        /// <summary>
        /// Same lookup as m_GetLastEmailNotifications, but against the SMS cache.
        /// </summary>
        private List<NotificationStatus> m_GetLastSmsNotifications(Notifier notifier)
        {
            MessageTemplateReader msgTempRdr = new MessageTemplateReader();
            MessageTemplate messageTemplate = msgTempRdr.GetByNotifierID(notifier.ID);
            List<NotificationStatus> returnList = null;
            if (!m_GetLastSmsNotificationsForUser().TryGetValue(messageTemplate.ID, out returnList))
                returnList = new List<NotificationStatus>();

            return returnList;
        }

        /// <summary>
        /// Scans the queue item's stored argument sentences for a field named TemplateID and reads
        /// the field right after it as the value.
        /// </summary>
        private int? m_ResolveTemplateID(GG.Command.CmdQueueItemBag queueItem)
        {
            GG.Command.CmdArgCollection args = new WelmeRel.Online.Command.CmdArgCollection();
            foreach (Privitix.Nmea.Sentence snt in args.LoadByCmdQueueItemID(queueItem.ID))
            {
                int index = snt.FindField("TemplateID");
                // A match at index 0 is not accepted; only positive indexes are read.
                if (index > 0)
                {
                    try
                    {
                        // A value that does not convert to an int is swallowed and the scan moves
                        // on to the next sentence.
                        return Convert.ToInt32(snt.GetField(index + 1));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // No sentence yielded a usable value; callers treat null as "skip this queue item".
            return null;
        }

        /// <summary>
        /// Keeps input order and silently drops IDs not in Tags. Example: IDs {5, 9} where only 5
        /// is known returns just tag 5; an empty input returns an empty list.
        /// </summary>
        protected List<UserTag> TagResolver(IEnumerable<int> tagIDs)
        {
            List<UserTag> returnList = new List<UserTag>();
            foreach (int tagID in tagIDs)
            {
                UserTag tag;
                if (Tags.TryGetValue(tagID, out tag))
                    returnList.Add(tag);
            }
            return returnList;
        }
        
        /// <summary>
        /// Loads all application tags once, including the tagged practice per the reader argument.
        /// If several tags share the All or Me kind, the later one wins.
        /// </summary>
        protected void m_initTags()
        {
            if (m_tags == null)
            {
                m_tags = new Dictionary<int, UserTag>();

                UserTagReader rdr = new UserTagReader();
                foreach (UserTag tag in rdr.GetByApplication(ApplicationID, true /*Include tagged practice*/))
                {
                    m_tags.Add(tag.ID, tag);
    
                    if (tag.Kind == UserTagKind.All)
                        m_AllTag = tag;
                    else if (tag.Kind == UserTagKind.Me)
                        m_MeTag = tag;
                }
            }
        }

        /// <summary>
        /// Every access goes through m_initTags, so reading Tags, _AllTag or _MeTag in any order
        /// triggers the single load.
        /// </summary>
        public Dictionary<int, UserTag> Tags
        {
            get
            {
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

        /// <summary>
        /// Loaded once per instance; PartOf depends on this to find rule tags containing the user.
        /// </summary>
        public Dictionary<int, UserTag> UserTags
        {
            get
            {
                if (m_userTags == null)
                {
                    m_userTags = new Dictionary<int, UserTag>();

                    UserTagReader rdr = new UserTagReader();
                    foreach (UserTag tag in rdr.GetByUserAndApplication(UserID, ApplicationID))
                        m_userTags.Add(tag.ID, tag);
                }
                return m_userTags;
            }
        }
        
        /// <summary>
        /// The privilege manager returns tag IDs; passing them through TagResolver means only tags
        /// known to the application end up in the dictionary.
        /// </summary>
        private void m_initReadDataTags()
        {
            if (m_readDataTags == null)
            {
                m_readDataTags = new Dictionary<int, UserTag>();

                PrivilegeManager pm = new PrivilegeManager();
                foreach (UserTag tag in TagResolver(pm.LoadTagAccessForUser(ApplicationID, UserID)))
                    m_readDataTags.Add(tag.ID, tag);
            }
        }

        /// <summary>
        /// Returns the live value collection of the cache, so callers see it in dictionary order.
        /// </summary>
        protected Dictionary<int, UserTag>.ValueCollection GetReadDataTags()
        {
            m_initReadDataTags();
            return m_readDataTags.Values;
        }

        protected bool HasReadAccessOnTag(int tagId)
        {
            m_initReadDataTags();
            return m_readDataTags.ContainsKey(tagId);
        }

        /// <summary>
        /// True when at least one read-data tag resolved; CreateContent uses it as the gate for all
        /// access and notification lists.
        /// </summary>
        protected bool HasReadAccess()
        {
            m_initReadDataTags();
            return m_readDataTags.Count > 0;
        }
        
        /// <summary>
        /// Devices owned by the user, loaded once and shared by the SMS and email state checks.
        /// </summary>
        protected List<DeviceBag> UserDevices
        {
            get
            {
                if (m_userdevices == null)
                {
                    DeviceReader dr = new DeviceReader();
                    m_userdevices = new List<DeviceBag>(dr.GetByOwnerID(UserID));
                }
                return m_userdevices;
            }
        }

        /// <summary>
        /// NOCONFIG when SMS is not configured at all; OK when any owned device uses the cell-phone
        /// device definition; otherwise NODEVICE.
        /// </summary>
        private ConfigState GetSmsState()
        {
            if (!SmsConfigHelper.IsSmsConfigured())
                return ConfigState.NOCONFIG;
            else
            {
                // See if the user has a cell phone device
                DeviceDefinition cellDevDef = new GG.Directory.Sms.CellPhoneDeviceDefinition();
                // The definition must be loaded before its ID is meaningful for the comparison
                // below.
                cellDevDef.Load();
                foreach (DeviceBag bag in UserDevices)
                    if (bag.DeviceDefinitionID == cellDevDef.ID)
                        return ConfigState.OK;

                return ConfigState.NODEVICE;
            }
        }

        /// <summary>
        /// Same three-way decision as GetSmsState, using the email configuration check and the
        /// email device definition.
        /// </summary>
        private ConfigState GetEmailState()
        {
            if (!ProviderManager.IsEmailConfigured())
                return ConfigState.NOCONFIG;
            else
            {
                // See if the user has a email device
                DeviceDefinition emailDevDef = new GG.Directory.Email.EmailDeviceDefinition();
                emailDevDef.Load();
                foreach (DeviceBag bag in UserDevices)
                    if (bag.DeviceDefinitionID == emailDevDef.ID)
                        return ConfigState.OK;

                return ConfigState.NODEVICE;
            }
        }

        /// <summary>
        /// Computed on first read and then fixed for the instance; CreateContent reads it once per
        /// notifier and again when binding.
        /// </summary>
        protected ConfigState SmsState
        {
            get
            {
                if (m_smsState == null)
                    m_smsState = GetSmsState();
                return (ConfigState)m_smsState;
            }
        }

        protected ConfigState EmailState
        {
            get
            {
                if (m_emailState == null)
                    m_emailState = GetEmailState();
                return (ConfigState)m_emailState;
            }
        }

        /// <summary>
        /// Loaded once; PartOf calls it for each rule, so the reader runs a single time per
        /// instance.
        /// </summary>
        public List<int> GetCurrentlyActiveEvents()
        {
            if (m_currentlyActiveEvents == null)
            {
                m_currentlyActiveEvents = new List<int>();
                EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
                foreach (int ruleId in reader.GetRuleIdOfActiveEvents(this.ApplicationID, UserID))
                    m_currentlyActiveEvents.Add(ruleId);
            }
            return m_currentlyActiveEvents;
        }

        /// <summary>
        /// Uses the same key rule as PutAccessDataToCache, so all rules without tags resolve to
        /// entry -1.
        /// </summary>
        protected TagAccessCollection GetAccessDataFromCache(EventExpressionEvaluator rule)
        {
            int key = (rule.TagIDs.Count == 0 ? -1 : rule.ID);
            TagAccessCollection cachedAccessData = null;
            if (m_cachedAccessData.TryGetValue(key, out cachedAccessData))
                return cachedAccessData;
            else
                return null;
        }

        /// <summary>
        /// First write wins; a second put for an existing key returns false and leaves the stored
        /// data untouched.
        /// </summary>
        protected bool PutAccessDataToCache(EventExpressionEvaluator rule, TagAccessCollection accessData)
        {
            int key = (rule.TagIDs.Count == 0 ? -1 : rule.ID);
            if (!m_cachedAccessData.ContainsKey(key))
            {
                m_cachedAccessData.Add(key, accessData);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For a rule with tags, each resolved rule tag collects sources: Full when the user reads
        /// that tag directly, Partial for each other Normal read-data tag sharing a user with it,
        /// and Full when the user reads the All tag. Example: rule tag A, user reads group G
        /// sharing user 7 with A, and reads All. A gets Partial via G and Full via All, so
        /// A.FullAccess is true.
        /// </summary>
        protected TagAccessCollection GetAccessForRule(EventExpressionEvaluator rule)
        {
            TagAccessCollection cachedAccessData = GetAccessDataFromCache(rule);
            if (cachedAccessData != null)
                return cachedAccessData;

            // Only resolved rule tags are considered, so a rule whose tag IDs are all unknown
            // yields an empty collection and is skipped by CreateContent.
            bool ruleHasTags = rule.TagIDs.Count > 0;
			TagAccessCollection accessData = new TagAccessCollection();
            if (ruleHasTags)
            {
                List<UserTag> ruleTags = TagResolver(rule.TagIDs);
                foreach (UserTag ruleTag in ruleTags)
                {
                    // Does the user have access to view data on this tag?
                    if (this.HasReadAccessOnTag(ruleTag.ID))
                        accessData.Add(ruleTag, new EventRuleOverview.AccessSource(ruleTag, EventRuleOverview.AccessSource.AccessKind.Full));

                    // Check if user has access to the rule tag from another read-tag using group type tags
                    foreach (UserTag readDataTag in this.GetReadDataTags())   // Loop through the user's read data tags
                        if (readDataTag.ID != ruleTag.ID &&         // Not same tag as the rule's tag
                            readDataTag.Kind == UserTagKind.Normal && // Only group type tags allowed
                            HasIntersection(ruleTag.UsersIDs, readDataTag.UsersIDs))  // Match if the rule's tag and the read data tag share at least one user
                            accessData.Add(ruleTag, new EventRuleOverview.AccessSource(readDataTag, EventRuleOverview.AccessSource.AccessKind.Partial));

                    // Check access when user has access to _ReadData.All
                    if (_AllTag != null && HasReadAccessOnTag(_AllTag.ID))
                        accessData.Add(ruleTag, new EventRuleOverview.AccessSource(_AllTag, EventRuleOverview.AccessSource.AccessKind.Full));
                }

                // With Me read access, one Full entry is filed under the Me tag itself if any rule
                // tag contains the user; the break keeps it to one entry.
                if (_MeTag != null && HasReadAccessOnTag(_MeTag.ID))
                    // Check access when user has access to _ReadData.Me
                    foreach (UserTag tag in ruleTags)
                        if (tag.UsersIDs.Contains(UserID))
                        {
                            accessData.Add(_MeTag, new EventRuleOverview.AccessSource(_MeTag, EventRuleOverview.AccessSource.AccessKind.Full));
                            break;
                        }
            }
            else
            {
                // A rule without tags covers everyone, so All read access gives a single Full
                // entry. Without it, each Normal read-data tag gives a Partial source, filed under
                // the All tag if one exists, else under that read tag.
                if (_AllTag != null && HasReadAccessOnTag(_AllTag.ID))
                    accessData.Add(_AllTag, new EventRuleOverview.AccessSource(_AllTag, EventRuleOverview.AccessSource.AccessKind.Full));
                else
                    foreach (UserTag readDataTag in this.GetReadDataTags())
                        if (readDataTag.Kind == UserTagKind.Normal /* Right now we don't care about Me and All ReadData tags, since a subset of these notifications are added also as "normal" group ReadData tags, and will thus get the correct tag access attached to it */)
                            accessData.Add(_AllTag ?? readDataTag, new EventRuleOverview.AccessSource(readDataTag, EventRuleOverview.AccessSource.AccessKind.Partial));

                // Check access when user has access to _ReadData.Me
                if (_MeTag != null && HasReadAccessOnTag(_MeTag.ID))
                    accessData.Add(_MeTag, new EventRuleOverview.AccessSource(_MeTag, EventRuleOverview.AccessSource.AccessKind.Full));
            }

            // Cached under rule ID, or under -1 for tag-less rules, so the next tag-less rule
            // returns this same object.
            PutAccessDataToCache(rule, accessData);
            return accessData;
        }

        /// <summary>
        /// Returns true on the first shared ID. IDs in the first list must be distinct, since
        /// Dictionary.Add throws on a repeat. Example: {1, 2} and {3, 2} gives true at 2; an empty
        /// list on either side gives false.
        /// </summary>
        protected bool HasIntersection(IList<int> userIDsA, IList<int> userIDsB)
        {
            // Populate a temporar Dictionary and loop through the contents of the other list while checking for a match in the Dictionary
            Dictionary<int, bool> dicA = new Dictionary<int, bool>(userIDsA.Count);
            foreach(int iA in userIDsA)
                dicA.Add(iA, true);

            foreach (int iB in userIDsB)
                #pragma warning disable 665
                if (dicA.ContainsKey(iB) == true)
                    #pragma warning restore 665
                    return true;

            return false;
        }

        /// <summary>
        /// True as soon as any tag lists the user; an empty tag list gives false.
        /// </summary>
        protected bool IsUserInTags(int userID, List<UserTag> tags)
        {
            foreach (UserTag tag in tags)
                if (tag.UsersIDs.Contains(userID) == true)
                    return true;
            return false;
        }

        /// <summary>
        /// Runs for each item of the alarms repeater and binds its nested tag-access repeater to
        /// the item's sorted TagAccess elements.
        /// </summary>
        protected void EventRuleAccessRepeater_DataBound(object sender, RepeaterItemEventArgs e)
        {
            // Find nested Repeater and databind it
			Repeater nestedRepeater = e.Item.FindControl("repeater_tagAccess") as Repeater;
			if (nestedRepeater != null)
			{
				nestedRepeater.DataSource = ((EventRuleAccess)e.Item.DataItem).AccessData.Elements;
				nestedRepeater.DataBind();
			}
        }

        /// <summary>
        /// Used by both notification repeaters; each item gets its notification history and its
        /// tag-access list bound to two nested repeaters.
        /// </summary>
        protected void EventRuleNotificationsRepeater_DataBound(object sender, RepeaterItemEventArgs e)
        {
            // Find nested Repeater and databind it
            Repeater nestedRepeater = e.Item.FindControl("repeater_lastNotifications") as Repeater;
            if (nestedRepeater != null)
            {
                nestedRepeater.DataSource = ((EventRuleNotifications)e.Item.DataItem).Notifications;
                nestedRepeater.DataBind();
            }
            // The variable is reused, so the second lookup is independent of whether the first
            // nested repeater was found.
            nestedRepeater = e.Item.FindControl("repeater_tagAccess") as Repeater;
			if (nestedRepeater != null)
			{
				nestedRepeater.DataSource = ((EventRuleNotifications)e.Item.DataItem).AccessData.Elements;
				nestedRepeater.DataBind();
			}
        }

        /// <summary>
        /// Joins tag links with ", " and trims the trailing separator. Example: tags A and B give
        /// "A, , B, " before trimming and "A, B" after; no tags give an empty string.
        /// </summary>
        protected string ProduceTagList(List<UserTag> tags)
        {
            StringBuilder sb = new StringBuilder();
            foreach (UserTag tag in tags)
            {
                sb.Append(this.GetLink(tag));
                sb.Append(", ");
            }
            if (sb.Length >= 2)
                sb.Length -= 2;
            return sb.ToString();
        }

        /// <summary>
        /// Emits one list item per access source in AccessSources order; Full sources are rendered
        /// bold and Partial ones plain.
        /// </summary>
        protected string RenderAccessListItems(TagAccess tagAccess)
        {
            StringBuilder returnString = new StringBuilder();
            foreach (AccessSource accessSource in tagAccess.AccessSources)
            {
                if (accessSource.Kind == AccessSource.AccessKind.Partial)
                {
					returnString.Append("<li>_ReadData." + GetLink(accessSource.ReadDataTag) + " <span data-lang>gives partial access to</span> " + GetLink(tagAccess.Tag) + "</li>");
                }
                else // HasAccess
                {
					returnString.Append("<li style=\"font-weight:bold;\">_ReadData." + GetLink(accessSource.ReadDataTag) + " <span data-lang>gives full access to</span> " + GetLink(tagAccess.Tag) + "</li>");
                }
            }
            return returnString.ToString();
        }

        /// <summary>
        /// Maps a delivery status to a traffic-light image under the overview images folder,
        /// resolved relative to the application root.
        /// </summary>
        protected string RenderNotificationIcon(DeliveryStatus deliveryStatus)
        {
            string imgFile;
            switch (deliveryStatus)
            {
                case DeliveryStatus.Delivered:
                    imgFile = "icon_green.png";
                    break;
                // Pending and Queued count as pending (yellow); every status other than Delivered,
                // Pending and Queued shows as failed (red).
                case DeliveryStatus.Pending:
                case DeliveryStatus.Queued:
                    imgFile = "icon_yellow.png";
                    break;
                default:
                    imgFile = "icon_red.png";
                    break;
            }
            return string.Format("<img src=\"{0}\"></img>", (ResolveUrl("~/WebControls/Images/Overview/") + imgFile));
        }

        private Privitix.Localization.TimeZone m_timeZone = null;
        private CultureInfo m_cultureInfo = null;
        /// <summary>
        /// Takes the time zone and culture from the current session on first call and reuses them,
        /// then formats the converted time with that culture's default pattern.
        /// </summary>
        protected string LocalizeDate(DateTime dt)
        {
            if(m_timeZone == null)
                m_timeZone = Privitix.Directory.Session.CurrentSession.Locale.TimeZone;
            if (m_cultureInfo == null)
                m_cultureInfo = Privitix.Directory.Session.CurrentSession.Locale.CultureInfo;

            return m_timeZone.ToLocalTime(dt).ToString(m_cultureInfo);
        }

        /// <summary>
        /// Row for the "part of" list: the rule, the user's own tags among the rule's tags, and
        /// whether the rule currently has an active event for the user.
        /// </summary>
        public class PartOf
        {
            public EventExpressionEvaluator Rule
            {
                get;
                private set;
            }

            public List<UserTag> TagsContainUser
            {
                get;
                private set;
            }

            public bool RuleContainsUser
            {
                get
                {
                    // A rule without tags counts as containing every user, so it is always listed.
                    return this.Rule.TagIDs.Count == 0 || this.TagsContainUser.Count > 0;
                }
            }

            public bool RuleWithNoTags
            {
                get
                {
                    return this.Rule.TagIDs.Count == 0;
                }
            }

            public bool CurrentState
            {
                get;
                private set;
            }

            public PartOf(EventExpressionEvaluator rule, EventRuleOverview overview)
            {
                this.Rule = rule;
                this.TagsContainUser = new List<UserTag>();
                foreach (int tagID in rule.TagIDs)
                {
                    UserTag tag = null;
                    if (overview.UserTags.TryGetValue(tagID, out tag))
                        this.TagsContainUser.Add(tag);
                }

                // Taken from the user's active-event rule IDs loaded once by the overview.
                this.CurrentState = overview.GetCurrentlyActiveEvents().Contains(rule.ID);
            }
        }

        /// <summary>
        /// Row for the alarms list, pairing a rule with the tag access computed for it; the access
        /// object may be shared with other rows through the cache.
        /// </summary>
        public class EventRuleAccess
        {
            public EventExpressionEvaluator Rule
            {
                get;
                private set;
            }

            public TagAccessCollection AccessData
            {
                get;
                private set;
            }

            public EventRuleAccess(EventExpressionEvaluator rule /*This rule may contain 0 or more Tags*/, TagAccessCollection accessData)
            {
                this.Rule = rule;
                this.AccessData = accessData;
            }
        }

        /// <summary>
        /// Adds the notification history gathered from all matching notifiers of one channel on the
        /// rule.
        /// </summary>
        public class EventRuleNotifications : EventRuleAccess
        {
            public List<NotificationStatus> Notifications
            {
                get;                
                private set;
            }

            public EventRuleNotifications(EventExpressionEvaluator rule /*This rule may contain 0 or more Tags*/, TagAccessCollection accessData) : base (rule, accessData)
            {
                this.Notifications = new List<NotificationStatus>();
            }
        }

        /// <summary>
        /// One queue item's delivery status with its queued and delivered timestamps, copied as
        /// read from the queue.
        /// </summary>
        public class NotificationStatus
        {
            public DateTime TimeQueued
            {
                get;
                private set;
            }

            public DateTime TimeDelivered
            {
                get;
                private set;
            }

            public DeliveryStatus Status
            {
                get;
                private set;
            }

            public NotificationStatus(DeliveryStatus status, DateTime timeQueued, DateTime timeDelivered)
            {
                this.Status = status;
                this.TimeQueued = timeQueued;
                this.TimeDelivered = timeDelivered;
            }
        }

        /// <summary>
        /// Groups access sources by tag ID; the first UserTag instance passed for an ID is the one
        /// kept as TagAccess.Tag.
        /// </summary>
        public class TagAccessCollection
        {
            Dictionary<int, TagAccess> m_tagAccessDic = new Dictionary<int, TagAccess>();
            public void Add(UserTag tag, AccessSource accessSource)
            {
                int tagID = tag.ID;
                if (!m_tagAccessDic.ContainsKey(tagID))
                {
                    TagAccess tagAccess = new TagAccess(tag);
                    m_tagAccessDic.Add(tagID, tagAccess);
                }
                m_tagAccessDic[tagID].Add(accessSource);
            }

            /// <summary>
            /// The elements in the Collection are sorted alphabetically.
            /// </summary>
            public List<TagAccess> Elements
            {
                // Builds a new list on every read, sorted by tag name ignoring case, so callers
                // can change it without affecting the collection.
                get
                {
                    List<TagAccess> elements = new List<TagAccess>(m_tagAccessDic.Values);
                    elements.Sort(delegate(TagAccess a, TagAccess b)
                    {
                        return string.Compare(a.Tag.Name, b.Tag.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                    );
                    return elements;
                }
            }
        }

        /// <summary>
        /// One tag's access entry; FullAccess becomes true once any Full source is added and is
        /// never set back to false.
        /// </summary>
        public class TagAccess
        {
            public UserTag Tag
            {
                get;
                private set;
            }

            public bool FullAccess
            {
                get;
                private set;
            }

            private List<AccessSource> m_AccessSources = new List<AccessSource>();
            /// <summary>
            /// Sorts the sources by read-data tag name ignoring case when sources have been added,
            /// then hands out a read-only wrapper over the same list.
            /// </summary>
            public ReadOnlyCollection<AccessSource> AccessSources
            {
                get
                {
                    if (m_isDirty)
                        m_AccessSources.Sort(
                            delegate(AccessSource a, AccessSource b)
                            {
                                return String.Compare(a.ReadDataTag.Name, b.ReadDataTag.Name, StringComparison.InvariantCultureIgnoreCase);
                            }
                        );
                    return m_AccessSources.AsReadOnly();
                }
            }

            /// <summary>
            /// Sources are appended in arrival order; the dirty flag makes the next AccessSources
            /// read sort them.
            /// </summary>
            public void Add(AccessSource accessSource)
            {
                m_isDirty = true;
                if (!FullAccess && accessSource.Kind == AccessSource.AccessKind.Full)
                    FullAccess = true;
                m_AccessSources.Add(accessSource);
            }

            private bool m_isDirty = false;
            public TagAccess(UserTag tag)
            {
                this.Tag = tag;
                this.FullAccess = false;
            }
        }

        /// <summary>
        /// One read-data tag that grants access, with Full for a direct or All/Me grant and Partial
        /// for a group tag sharing users with the rule tag.
        /// </summary>
        public class AccessSource
        {
            public UserTag ReadDataTag
            {
                get;
                private set;
            }

            public enum AccessKind
            {
                Full,
                Partial
            }

            public AccessKind Kind
            {
                get;
                private set;
            }

            public AccessSource(UserTag readDataTag, AccessKind accessKind)
            {
                this.ReadDataTag = readDataTag;
                this.Kind = accessKind;
            }
        }
    }
}
