/*
 * Builds the XML data for a weekly distance report covering selected vehicle-tracker users, and
 * exposes it through two HTML report viewers. A viewer keeps the parameters and context given to
 * LoadReport. Its Source property then builds a DistanceReportSource, telling it whether the
 * viewer is the detailed variant. WriteXml walks the filtered users and fetches each user's trips
 * for the period. It groups the trips by week, and also by day when detailed, and writes a date
 * span, trips and a summary for each group, plus per-vehicle totals. LoadReport must run before
 * Source is read, because the source constructor reads the stored parameter dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using WelmeRel;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Reporting;
using WelmeRel.VehicleTracker;
using Privitix.Localization;
using Privitix.Reflection;

namespace WelmeRel.Reports.DistanceReport
{
    #region Distance Report Source
    /// <summary>
    /// Report data source whose parameters are read once in the constructor; the matching user list
    /// is built lazily on the first read of Users.
    /// </summary>
    public class DistanceReportSource : ReportSource
    {
        #region Private members
        private string m_strReportName;
        private string m_strStoredName;
        /// <summary>
        /// Ids of the users to include; when the Users parameter is absent this is empty, so Users
        /// yields nothing and no Vehicle elements are written.
        /// </summary>
        private List<int> m_iListUserId;
        private PeroidicalParameter m_Period;
        private bool m_bDetailed;
        /// <summary>
        /// Cache filled by the Users getter; it starts empty and is only appended to there.
        /// </summary>
        private List<GateUserBag> m_listUsers = new List<GateUserBag>();
        #endregion

        #region Constructor
        public DistanceReportSource(string strReportName, int iAppID, System.Globalization.CultureInfo culture, Locale locale, Dictionary<string, ReportParameter> rpParams, bool bDetailed)
            : base(iAppID, culture, new TimeSpan(0), locale)
        {
            // Period is required and its absence throws; Users and StoredName are optional and
            // default to an empty list and an empty string.
            if (rpParams.ContainsKey("Period") == false)
            {
                throw new WelmeRel.Online.Reporting.ReportException("Missing report parameter: Period");
            }

            m_strReportName = strReportName;
            // The casts assume each parameter has the expected concrete type; a parameter of
            // another type makes the cast throw.
            m_iListUserId = rpParams.ContainsKey("Users") ? ((ArrayReportParameter)rpParams["Users"]).ToList<int>() : new List<int>();
            m_Period = (PeroidicalParameter)rpParams["Period"];
            m_strStoredName = rpParams.ContainsKey("StoredName") ? (String)((GenericReportParameter)rpParams["StoredName"]).Value : string.Empty;
            m_bDetailed = bDetailed;
        }
        #endregion

        #region ReportSource
        /// <summary>
        /// Writes Report with a Head (translated name, stored name, application) and a Body holding
        /// one Vehicle element per filtered user.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Report");
            {
                writer.WriteStartElement("Head");
                {
                    writer.WriteElementString("Name", Translate(m_strReportName, "VehicleTracker"));
                    writer.WriteElementString("StoredName", m_strStoredName);
                    writer.WriteStartElement("Application");
                    {
                        writer.WriteElementString("ID", Application.ID.ToString());
                        writer.WriteElementString("Name", Application.Name);
                        writer.WriteElementString("Description", Application.Description);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Body");
                {
                    writer.WriteStartElement("Vehicles");
                    {
                        foreach (GateUserBag gubUser in this.Users)
                        {
                            // Trips are fetched once per user and grouped twice; the day grouping
                            // is only written when the detailed flag is set.
                            List<ReportTrip> rptrips = new List<ReportTrip>(GetReportTrips(gubUser, m_Period));
                            List<ReportTrip> rptripsWeeks = new List<ReportTrip>(GroupReportTrips(rptrips, DateGrouping.Week));
                            List<ReportTrip> rptripsDays = new List<ReportTrip>(GroupReportTrips(rptrips, DateGrouping.Day));

                            // Vehicle totals are accumulated from the week groups only, so the
                            // optional day groups do not count the same trips twice.
                            double dblTotalDistance = 0.0;
                            double dblTotalMaxSpeed = 0.0;
                            TimeSpan tsTotalTravelTime = new TimeSpan();
                            TimeSpan tsTotalIdleTime = new TimeSpan();

                            writer.WriteStartElement("Vehicle");
                            {
                                writer.WriteStartElement("Name");
                                writer.WriteString(gubUser.Name);
                                writer.WriteEndElement();
                                writer.WriteStartElement("Username");
                                writer.WriteString(gubUser.Username);
                                writer.WriteEndElement();

                                // The vehicle-level span is the whole requested period converted
                                // to local time, not the span of the trips found.
                                base.WriteDateSpan(writer, GetLocalDateTime(m_Period.PeriodStart), GetLocalDateTime(m_Period.PeriodEnd));

                                writer.WriteStartElement("SubReports");
                                {
                                    foreach (ReportTrip subreport in rptripsWeeks)
                                    {
                                        writer.WriteStartElement("SubReport");
                                        writer.WriteAttributeString("type", "week");

                                        // Moves the first trip's local time back to the Monday of
                                        // its week, using DayOfWeek numbering where Monday is 1.
                                        // For a Wednesday (3) this adds ((3 + 6) % 7) * -1 = -2 days,
                                        // and for a Sunday (0) it adds -6 days.
                                        DateTime dtStartDate = GetLocalDateTime(subreport.MinTime).AddDays((((int)GetLocalDateTime(subreport.MinTime).DayOfWeek + 6) % 7) * -1);
                                        // Truncating to midnight makes the span start at Monday
                                        // 00:00, and the end becomes Sunday 23:59:59.999 of the
                                        // same week.
                                        dtStartDate = dtStartDate.Date;
                                        DateTime dtEndDate = dtStartDate.AddDays(7).AddMilliseconds(-1);

                                        base.WriteDateSpan(writer, dtStartDate, dtEndDate);

                                        writer.WriteStartElement("Trips");
                                        {
                                            // The week's inner trips are regrouped by day, so each
                                            // entry written under Trips is one day's aggregate
                                            // rather than a single trip.
                                            foreach (ReportTrip trip in GroupReportTrips(subreport.InnerTrips, DateGrouping.Day))
                                            {
                                                base.WriteTrip(writer, trip);
                                            }
                                        }
                                        writer.WriteEndElement();

                                        WriteSummary(writer, subreport.Distance, subreport.AvgSpeed, subreport.MaxSpeed, subreport.TravelTime, subreport.IdleTime);

                                        writer.WriteEndElement();

                                        dblTotalDistance = dblTotalDistance + subreport.Distance;
                                        // The total max speed is the largest of the weekly maxima,
                                        // starting from 0.0.
                                        dblTotalMaxSpeed = dblTotalMaxSpeed < subreport.MaxSpeed ? subreport.MaxSpeed : dblTotalMaxSpeed;
                                        tsTotalTravelTime = tsTotalTravelTime.Add(subreport.TravelTime);
                                        tsTotalIdleTime = tsTotalIdleTime.Add(subreport.IdleTime);
                                    }
                                }

                                // Day subreports are written as siblings of the week subreports
                                // inside the same SubReports element.
                                if (m_bDetailed)
                                {
                                    foreach (ReportTrip subreport in rptripsDays)
                                    {
                                        writer.WriteStartElement("SubReport");
                                        writer.WriteAttributeString("type", "day");

                                        // A day's span runs from its first to its last track point
                                        // in local time, not from midnight to midnight.
                                        base.WriteDateSpan(writer, GetLocalDateTime(subreport.StartTrackPoint.UTC), GetLocalDateTime(subreport.EndTrackPoint.UTC));

                                        writer.WriteStartElement("Trips");
                                        {
                                            foreach (ReportTrip trip in subreport.InnerTrips)
                                            {
                                                // Passes true to the three-argument WriteTrip,
                                                // unlike the week section, which calls the base
                                                // two-argument form.
                                                WriteTrip(writer, trip, true);
                                            }
                                        }
                                        writer.WriteEndElement();

                                        WriteSummary(writer, subreport.Distance, subreport.AvgSpeed, subreport.MaxSpeed, subreport.TravelTime, subreport.IdleTime);

                                        writer.WriteEndElement();
                                    }
                                }
                                writer.WriteEndElement();

                                // Average speed is total distance divided by total travel seconds,
                                // e.g. 36000 over 3600 s gives 10 per second; it stays 0.0 when
                                // either value is zero, avoiding a division by zero.
                                double dblTotalTravelAvgSpeed = 0.0;
                                if (tsTotalTravelTime.TotalSeconds != 0 && dblTotalDistance != 0)
                                {
                                    dblTotalTravelAvgSpeed = dblTotalDistance / tsTotalTravelTime.TotalSeconds;
                                }

                                WriteSummary(writer, dblTotalDistance, dblTotalTravelAvgSpeed, dblTotalMaxSpeed, tsTotalTravelTime, tsTotalIdleTime);
                            }
                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a Summary element with Distance, TravelTime, IdleTime and a Speed element holding
        /// Average and Max, each converted to the locale's unit through a named measure.
        /// </summary>
        protected virtual void WriteSummary(XmlWriter writer, double dblDistance, double dblAvgSpeed, double dblMaxSpeed, TimeSpan tsTravelTime, TimeSpan tsIdle)
        {
            writer.WriteStartElement("Summary");

            Measure measDistance = GetLocaleMeasure("TRACK_DISTANCE", dblDistance);
            WriteLocalizedMeasure(writer, measDistance, "Distance");

            writer.WriteStartElement("TravelTime");
            WriteTimeSpan(writer, tsTravelTime);
            writer.WriteEndElement();

            writer.WriteStartElement("IdleTime");
            WriteTimeSpan(writer, tsIdle);
            writer.WriteEndElement();

            writer.WriteStartElement("Speed");
            // A NaN average, as can come from a group's 0/0 speed, is written as 0.0 instead.
            Measure measAVGSpeed = GetLocaleMeasure("REPORT_SPEED", Double.IsNaN(dblAvgSpeed) ? 0.0 : dblAvgSpeed);
            WriteLocalizedMeasure(writer, measAVGSpeed, "Average");

            Measure measMaxSpeed = GetLocaleMeasure("REPORT_SPEED", dblMaxSpeed);
            WriteLocalizedMeasure(writer, measMaxSpeed, "Max");

            writer.WriteEndElement();
            writer.WriteEndElement();
            
        }
        #endregion

        #region Properties
        /// <summary>
        /// Keeps base users whose Id is in the requested list, in base.Users order; duplicate ids
        /// do not duplicate users. If nothing matches, the cache stays empty and base.Users is
        /// scanned again on every read.
        /// </summary>
        public override IEnumerable<GateUserBag> Users
        {
            get
            {
                if (m_listUsers.Count == 0)
                {
                    foreach (GateUserBag gubUser in base.Users)
                    {
                        if (m_iListUserId.Contains(gubUser.Id))
                        {
                            m_listUsers.Add(gubUser);
                        }
                    }
                }
                return m_listUsers;
            }
        }
        #endregion
    }
    #endregion

    #region Distance Report Viewer
    /// <summary>
    /// Viewer that stores LoadReport's parameters and context and turns them into a
    /// DistanceReportSource on demand; subclasses differ only in install keys and file path.
    /// </summary>
    public abstract class DistanceReportViewer : HtmlReportViewer, IStoreableReport
    {
        #region ReportSource

        private int m_iAppId;
        private System.Globalization.CultureInfo m_culture;
        private Locale m_locale;
        private Dictionary<string, ReportParameter> m_Params;

        public DistanceReportViewer()
            : base()
        { }

        public override ReportSource Source
        {
            get
            {
                // The detailed flag comes from a runtime type test, so any subclass of
                // DistanceReportViewerWeeklyDetails also gets day subreports.
                bool bDetailed = (this is DistanceReportViewerWeeklyDetails);
                // A new source is built on every read, so the user cache of a previous source is
                // not reused; the viewer's Name becomes the report name that the source
                // translates.
                return new DistanceReportSource(this.Name, m_iAppId, m_culture, m_locale, m_Params, bDetailed);
            }
        }

        public override IEnumerable<Type> SupportedApplicationDefinitions
        {
            get
            {
                // Limits the report to applications defined by the vehicle tracker definition.
                return new Type[] { typeof(VehicleTrackerApplicationDefinition) };
            }
        }

        /// <summary>
        /// Stores the context values and the parameter dictionary as given, without checking them;
        /// Source relies on them being set first.
        /// </summary>
        public void LoadReport(Dictionary<string, ReportParameter> parameters, ReportContext context)
        {
            this.m_iAppId = context.ApplicationID;
            this.m_locale = context.Locale;
            this.m_culture = context.ClientCulture;
            this.m_Params = parameters;
        }

        #endregion
    }
    #endregion

    #region DistanceReportViewerWeekly
    /// <summary>
    /// Weekly variant without day subreports; its install name and description are localization
    /// keys.
    /// </summary>
    [Loadable(Installable = true, Description = "Weekly distance report to VehicleTracker")]
    public class DistanceReportViewerWeekly : DistanceReportViewer
    {
        public DistanceReportViewerWeekly()
            : base()
        { }

        protected override string InstallName
        {
            get
            {
                return "REPORT_DISTANCE_REPORTWEEKLY_NAME";
            }
        }

        public override string InstallDescription
        {
            get
            {
                return "REPORT_DISTANCE_REPORTWEEKLY_DESCRIPTION";
            }
        }

        public override string ReportFilePath
        {
            get
            {
                // The type query value selects the weekly page variant.
                return "DistanceReport/DistanceReport.aspx?type=weekly";
            }
        }
    }
    #endregion

    #region DistanceReportViewerWeeklyDetails
    /// <summary>
    /// Detailed variant; the base viewer detects this type to add day subreports to each vehicle.
    /// </summary>
    [Loadable(Installable = true, Description = "Weekly distance report with details to VehicleTracker")]
    public class DistanceReportViewerWeeklyDetails : DistanceReportViewer
    {
        #region Public Methods

        public DistanceReportViewerWeeklyDetails()
            : base()
        { }

        #endregion

        #region Properties

        protected override string InstallName
        {
            get
            {
                return "REPORT_DISTANCE_REPORTWEEKLYDETAILS_NAME";
            }
        }

        public override string InstallDescription
        {
            get
            {
                return "REPORT_DISTANCE_REPORTWEEKLYDETAILS_DESCRIPTION";
            }
        }

        public override string ReportFilePath
        {
            get
            {
                // The type query value selects the details page variant.
                return "DistanceReport/DistanceReport.aspx?type=details";
            }
        }

        #endregion
    }
    #endregion
}
