/*
 * Turns event-rule report parameters into report XML. EventReportSource takes the rule ID, period,
 * rule name, stored name and user list from a parameter dictionary; WriteXml then writes a Report
 * element with a Head and a Body holding one SubReport per user ID. For each user it queries the
 * rule's gate events in the period, keeps those passing the time-of-day filter and the weekday
 * filter, and writes their stage, user, cause, start, stop, duration and arguments.
 * EventReportViewerBase keeps the state given to LoadReport and builds a fresh source from it on
 * every Source read, so LoadReport must come first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using WelmeRel.Online.Reporting;
using Privitix.Localization;
using NLog;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using Privitix.Collections;
using WelmeRel.VehicleTracker;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Reports.Event
{
    public class EventReportSource : ReportSource
    {
        #region Member variables

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private int m_iApplicationID = 0;
        private string m_strEventRuleName = string.Empty;
        private string m_strStoredName = string.Empty;
        private int m_iEventRuleID = 0;
        /// <summary>
        /// User IDs to report on. After construction the list is never empty, because an empty
        /// selection is replaced by the single ID 0.
        /// </summary>
        private List<int> m_listUserIDs = null;
        /// <summary>
        /// Report period. Its PeriodStart and PeriodEnd bound the event query and mark intersecting
        /// events; its TimeOfDayStart and TimeOfDayEnd filter events within each day.
        /// </summary>
        private PeroidicalParameter m_period = null;

        #endregion

        /// <summary>
        /// EventRuleID and Period are required and raise ReportException when absent. The other
        /// keys fall back to empty values. A parameter of the wrong type makes the casts throw
        /// InvalidCastException.
        /// </summary>
        public EventReportSource(int iAppId, CultureInfo culture, Locale locale, Dictionary<string, ReportParameter> parameters)
            : base(iAppId, culture, new TimeSpan(), locale)
        {
            m_iApplicationID = iAppId;

            if (parameters.ContainsKey("EventRuleID"))
            {
                // Value is unboxed straight to int, so it must hold a boxed int, as the page's
                // CollectReport stores it.
                m_iEventRuleID = (int)((GenericReportParameter)parameters["EventRuleID"]).Value;
            }
            else
            {
                throw new ReportException("Missing report parameter: EventRuleID");
            }

            if (!parameters.ContainsKey("Period"))
            {
                throw new ReportException("Missing report parameter: Period");
            }
            m_period = (PeroidicalParameter)parameters["Period"];

            m_strEventRuleName = parameters.ContainsKey("EventRuleName") ? (string)((GenericReportParameter)parameters["EventRuleName"]).Value : string.Empty;
            m_strStoredName = parameters.ContainsKey("StoredName") ? (string)((GenericReportParameter)parameters["StoredName"]).Value : string.Empty;
            // An absent Users key and a stored empty array both end up as an empty list here.
            m_listUserIDs = parameters.ContainsKey("Users") ? ((ArrayReportParameter)parameters["Users"]).ToList<int>() : new List<int>();

            // If no user is specified then fetch events for all users
            if (m_listUserIDs.Count == 0)
            {
                // The single 0 gives one SubReport without a User header in WriteXml, and 0 is
                // passed to the event reader as the user ID.
                m_listUserIDs.Add(0);
            }
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(XmlWriter writer)
        {
            m_nlog.Trace("Enter");

            // These bounds are compared with the local time of day of each event's start and end,
            // never with dates.
            TimeSpan startTimeOfDay = m_period.TimeOfDayStart;
            TimeSpan endtimeOfDay = m_period.TimeOfDayEnd;

            writer.WriteStartElement("Report"); // Start report

            // Write out report header
            writer.WriteStartElement("Head"); // Start report head
            writer.WriteElementString("Name", m_strEventRuleName);
            writer.WriteElementString("StoredName", m_strStoredName);

            // Write out Application
            writer.WriteStartElement("Application");
            writer.WriteElementString("ID", Application.ID.ToString());
            writer.WriteElementString("Name", Application.Name);
            writer.WriteElementString("Description", Application.Description);
            writer.WriteEndElement();

            // Write out the period (start and end)
            WriteDateSpan(writer, GetLocalDateTime(m_period.PeriodStart), GetLocalDateTime(m_period.PeriodEnd)); 
            writer.WriteEndElement();// End report head

            // Write out report content
            writer.WriteStartElement("Body");

            // Build hash of user IDs so that we only need to fetch all users once.
            GateUserReader userReader = new GateUserReader();
            
            // All requested users are fetched in one call and matched by Id inside the loop. For
            // the all-users list the result is never read, because the User header is skipped for
            // ID 0.
            List<GateUserBag> userBags = new List<GateUserBag>(userReader.GetUsersByIDs(m_listUserIDs, 0, -1));

            foreach (int iUserID in m_listUserIDs)
            {
                writer.WriteStartElement("SubReport");
                // The reader is obtained again for every user ID. The query is bounded by the
                // period and the rule ID, and it is filtered by the current user ID.
                IGateEventReader eventReader = TrackReaderFactory.GetGateEventReader(0, m_iApplicationID);
                List<GateEvent> eventList = 
                    new List<GateEvent>(eventReader.GetGateEvent(m_iApplicationID, 0, Int32.MaxValue, m_period.PeriodStart, m_period.PeriodEnd, m_iEventRuleID, iUserID, true));

                // Write out user report header
                if( iUserID != 0 )
                {
                    // The ID must be among the fetched users. Find returns null otherwise, and
                    // reading Name below would then throw.
                    GateUserBag userBag = userBags.Find(delegate(GateUserBag u) { return u.Id == iUserID; });
                    writer.WriteStartElement("User");
                    writer.WriteStartElement("Name");
                    writer.WriteString(userBag.Name); 
                    writer.WriteEndElement();
                    writer.WriteStartElement("Username");
                    writer.WriteString(userBag.Username);
                    writer.WriteEndElement();
                    writer.WriteEndElement();    
                }

                // One message reader serves all events of this user. It is used only to find the
                // stop position.
                GateMessageReader reportReader = new GateMessageReader();
                foreach (GateEvent gateEvent in eventList)
                {

                    // The event passes when the filter start lies inside the event, the filter end
                    // lies inside it, or the event lies wholly inside the filter. With an
                    // 08:00–17:59:59.999 filter, an event from 07:30 to 09:00 passes by the first
                    // clause, one from 10:00 to 11:00 passes by the third, and one from 18:30 to
                    // 19:00 fails all three.
                    bool isInTimeSpan = false;
                    bool isInTimeOfDay = false;

                    // Checks if any part of event within confines of Start/Stop time                
                    if ((startTimeOfDay <= GetLocalDateTime(gateEvent.BoundingBox.MaxTime).TimeOfDay && startTimeOfDay >= GetLocalDateTime(gateEvent.BoundingBox.MinTime).TimeOfDay)
                            || (endtimeOfDay <= GetLocalDateTime(gateEvent.BoundingBox.MaxTime).TimeOfDay && endtimeOfDay >= GetLocalDateTime(gateEvent.BoundingBox.MinTime).TimeOfDay)
                            || (startTimeOfDay <= GetLocalDateTime(gateEvent.BoundingBox.MinTime).TimeOfDay && endtimeOfDay >= GetLocalDateTime(gateEvent.BoundingBox.MaxTime).TimeOfDay))
                    { // event overlaps the report start and end time of day filter
                        isInTimeOfDay = true;

                    }

                    // The weekday test runs only for a day-of-week period when the event starts
                    // and ends on the same local date. Any other period type keeps every event
                    // that passes the time-of-day test, and so does an event spanning several
                    // dates.
                    if (isInTimeOfDay) // Event falls into the time of day filter
                    {
                        // If days in the week filter is specified
                        if ((m_period is DaysInWeekPeriodicalParameter) && GetLocalDateTime(gateEvent.BoundingBox.MinTime).Date == GetLocalDateTime(gateEvent.BoundingBox.MaxTime).Date)
                        {
                            DaysInWeekPeriodicalParameter daysWeekReportParam = m_period as DaysInWeekPeriodicalParameter;
                            // IsInWeekDays receives the stored MinTime, not the local value used
                            // in the date comparison above.
                            if (daysWeekReportParam.IsInWeekDays(gateEvent.BoundingBox.MinTime))
                            {
                                isInTimeSpan = true;
                            }
                        }
                        else
                        {
                            isInTimeSpan = true;
                        }
                    }

                    if (isInTimeSpan) // Event falls within any configured time span
                    {               
                        // The stop position defaults to the event's own track point. It is
                        // replaced by the first message's track point when one exists. The Start
                        // element always uses the event's track point.
                        TrackPoint eventStopPoint = gateEvent.TrackPoint;

                        IList<GateMessage> msgs = new List<GateMessage>(reportReader.GetGateMessagesInEvent(gateEvent.EventId, 0, 1, true));
                        if( msgs.Count > 0 && msgs[0].TrackPoint != null ) // Get the track point from the first message in the event
                        {
                            eventStopPoint = msgs[0].TrackPoint;
                        }
                        

                        writer.WriteStartElement("Data");
                        writer.WriteAttributeString("Stage", gateEvent.Stage.ToString());

                        // Name and username come from the event's own user bag, not from userBags,
                        // so they are written in the all-users subreport too.
                        GateUserBag uInfo = gateEvent.GateUserBag;

                        writer.WriteStartElement("Name");
                        writer.WriteString(uInfo.Name);
                        writer.WriteEndElement();
                        writer.WriteStartElement("Username");
                        writer.WriteString(uInfo.Username);
                        writer.WriteEndElement();
                        writer.WriteStartElement("Cause");
                        writer.WriteString(gateEvent.Cause);
                        writer.WriteEndElement();

                        writer.WriteStartElement("Start");
                        // True when the event began before the period start, so the report shows
                        // only part of it.
                        bool intersects = gateEvent.BoundingBox.MinTime < m_period.PeriodStart;
                        writer.WriteAttributeString("Intersects", intersects.ToString());
                        writer.WriteStartElement("DateTime");
                        WriteDate(writer, GetLocalDateTime(gateEvent.BoundingBox.MinTime));
                        writer.WriteEndElement();// End DateTime

                        // Write Location (position, coordinates and address)
                        WritePosition(writer, gateEvent.TrackPoint);
                        WriteAddress(writer, gateEvent.TrackPoint);
                        writer.WriteEndElement(); // End Start

                        // Raw MaxTime minus MinTime. For example, 07:30 to 09:00 gives 01:30:00.
                        TimeSpan duration = new TimeSpan(gateEvent.BoundingBox.MaxTime.Ticks - gateEvent.BoundingBox.MinTime.Ticks);

                        writer.WriteStartElement("Stop");
                        // True when the event ends after the period end.
                        intersects = gateEvent.BoundingBox.MaxTime > m_period.PeriodEnd;
                        writer.WriteAttributeString("Intersects", intersects.ToString());
                        writer.WriteStartElement("DateTime");
                        WriteDate(writer, GetLocalDateTime(gateEvent.BoundingBox.MaxTime));
                        writer.WriteEndElement();// End DateTime
                        WritePosition(writer, eventStopPoint);
                        // The stop address is written only for finished events with a non-negative
                        // duration. Any other event gets a Stop with date and position but no
                        // address.
                        if (duration.TotalSeconds >= 0 && gateEvent.Stage == EventStage.Finished)
                        {
                            // Event is stopped, write out the address (or same as start address)
                            WriteAddress(writer, eventStopPoint);
                        }

                        writer.WriteEndElement(); // End Stop

                        writer.WriteStartElement("Duration");
                        WriteTimeSpan(writer, duration);
                        writer.WriteEndElement();

                        // Write out arguments
                        writer.WriteStartElement("Arguments");
                        foreach (EventArgument arg in gateEvent.Arguments)
                        {
                            writer.WriteStartElement("Argument");
                            // Each argument is rendered as text in the report's Locale.
                            writer.WriteString(arg.ToLocalizedString(Locale));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        // The first end closes Arguments, and this one closes Data.
                        writer.WriteEndElement();
                    }

                }

                writer.WriteEndElement(); // End user subreport
            }

            writer.WriteEndElement(); // End body
            writer.WriteEndElement(); // End report
            m_nlog.Trace("Exit");
        }
    }

    #region EventReportViewer

    /// <summary>
    /// Class that can create a html report
    /// </summary>
    public abstract class EventReportViewerBase : HtmlReportViewer, IStoreableReport
    {
        public EventReportViewerBase()
            : base()
        {
        }

        /// <summary>
        /// Each read builds a new EventReportSource from the fields set by LoadReport. Before
        /// LoadReport runs, the dictionary is null and construction fails.
        /// </summary>
        public override ReportSource Source
        {
            get
            {
                return new EventReportSource(m_iApplicationID, m_ClientCulture, m_locale, m_rpParams);                

            }            
        }

        #region IStoreableReport

        public override IEnumerable<Type> SupportedApplicationDefinitions
        {
            get
            {
                // Only the vehicle tracker application definition is listed.
                return new Type[] { typeof(VehicleTrackerApplicationDefinition) };
            }
        }

        int m_iApplicationID = 0;
        CultureInfo m_ClientCulture = null;
        Locale m_locale = null;
        Dictionary<string, ReportParameter> m_rpParams = null;

        /// <summary>
        /// Only references are stored. The dictionary is shared, not copied, so later changes to it
        /// reach the next Source read.
        /// </summary>
        public void LoadReport(Dictionary<string, ReportParameter> parameters, ReportContext context)
        {
            m_iApplicationID = context.ApplicationID;
            m_locale = context.Locale;
            m_ClientCulture = context.ClientCulture;
            m_rpParams = parameters;
        }

        #endregion

    }


    #endregion

    #region EventReportViewer

    /// <summary>
    /// Adds install name, description and loadable attribute.
    /// </summary>
    [Loadable(Installable = true, Description = "Channel report to VehicleTracker")]
    public class EventReportViewer : EventReportViewerBase
    {
        public EventReportViewer() : base() { }

        public override string ReportFilePath
        {
            // The page whose code-behind edits, validates and renders this report's parameters.
            get { return "EventReport/EventReport.aspx"; }
        }

        protected override string InstallName
        {
            get { return "REPORT_EVENT_RULE_NAME"; }
        }

        public override string InstallDescription
        {
            get { return ""; }
        }

    }

    #endregion

}
