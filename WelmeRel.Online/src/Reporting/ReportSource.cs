/*
 * Turns a user's tracked trips into report XML. Trips are read for a user and period, can be
 * merged into one summary per local day or per week, and each is written as a Trip element with
 * local times, positions, optional reverse-geocoded addresses, localized distances and speeds, and
 * time spans. Subclasses supply WriteXml, and every read of XPathDocument runs it again into
 * memory, which is what RawXml and XPathNavigator read from. A Locale, when given, drives the time
 * zone, unit conversion and translations; without one the code uses a fixed UTC offset, raw values
 * and untranslated keys. ReportTrip is a value whose Extend returns a merged summary without
 * changing either input.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;


using Privitix.DAO;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Geo;
using Privitix.Geo.Geocoding;

using WelmeRel.Tracks;
using WelmeRel.Online.Directory;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Message;


namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Base for reports over one application id; a subclass writes its document in WriteXml and
    /// reuses the protected writers for trips, positions, addresses, dates and measures.
    /// </summary>
    public abstract class ReportSource
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Culture for date and number text; Format replaces a null culture with the invariant one
        /// on first use.
        /// </summary>
        private CultureInfo m_culture;
        /// <summary>
        /// Added to UTC times only when no Locale is set.
        /// </summary>
        private TimeSpan m_tsLocalTimeOffset;
        /// <summary>
        /// Optional; when null, every localized step takes its fallback.
        /// </summary>
        private Locale m_locale;
        private int m_iAppId;

        public abstract void WriteXml(XmlWriter writer);

        // Cached Xml data
        XPathDocument m_XPathDoc = null;
        XPathNavigator m_XPathNav = null;

        /// <summary>
        /// Both this and the next field are loaded on first read by their properties and reused
        /// afterwards.
        /// </summary>
        Geocoder m_Geocoder = null;
        Application m_application = null;

        public ReportSource(int iAppId)
        {
            m_iAppId = iAppId;
            m_culture = CultureInfo.CurrentCulture;
            // Stores the negation of the machine's current UTC offset, so a machine at +02:00
            // stores minus two hours, which GetLocalDateTime adds to UTC times.
            m_tsLocalTimeOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Negate();
        }

        public ReportSource(int iAppId, CultureInfo culture, TimeSpan tsLocalTimeOffset)
            : this(iAppId, culture, tsLocalTimeOffset, null)
        {
        }

        public ReportSource(int iAppId, CultureInfo culture, TimeSpan tsLocalTimeOffset, Locale locale)
        {
            m_iAppId = iAppId;
            m_culture = culture;
            m_tsLocalTimeOffset = tsLocalTimeOffset;
            m_locale = locale;
        }     

        public virtual IEnumerable<GateUserBag> Users
        {
            get
            {
                // Each read of Users builds a new reader and asks it again for the users of this
                // application id.
                GateUserReader reader = new GateUserReader();
                return reader.GetGateUserByApplication(m_iAppId);
            }
        }

        public Application Application
        {
            get
            {
                if (m_application == null)
                {
                    // The business object is created on the first read only and the same instance
                    // is returned after that.
                    m_application = (Application)BOItem.CreateBoItem("applications", "application_id", m_iAppId);
                }

                return m_application;
            }
        }

        public virtual Geocoder Geocoder
        {
            get
            {
                if (m_Geocoder == null)
                {
                    GeocoderFactory factory = new GeocoderFactory();
                    // If the factory returns null, the field stays null, so the next read asks the
                    // factory again and WriteAddress skips geocoding.
                    m_Geocoder = factory.GetGeocoderByApplicationId(m_iAppId);
                }

                return m_Geocoder;
            }
        }

        /// <summary>
        /// Generates a Trip filled with nessisary statistics
        /// </summary>
        /// <param name="user"></param>
        /// <param name="dtUtcStart"></param>
        /// <param name="dtUtcEnd"></param>
        /// <returns></returns>
        public virtual IEnumerable<ReportTrip> GetReportTrips(GateUserBag user, DateTime dtUtcStart, DateTime dtUtcEnd)
        {
            // Wraps the UTC range as a period open on every weekday, so only the start and end
            // limit which messages count.
            CustomPeriodParameter period = new CustomPeriodParameter(dtUtcStart, dtUtcEnd, DaysInWeek.All);
            return GetReportTrips(user, period);
        }

        public virtual IEnumerable<ReportTrip> GetReportTrips(GateUserBag user, PeroidicalParameter period)
        {
            // The filter keeps a message only when it has a track point whose UTC time the period
            // accepts; a null message or point is dropped instead of being dereferenced. As an
            // iterator, nothing is read until the caller enumerates.
            foreach (Trip trip in (new FatFreakReader()).GetTrips(user.Id, period.PeriodStart, period.PeriodEnd, delegate (GateMessage msg) { return (msg == null || msg.TrackPoint == null) ? false : period.IsInside(msg.TrackPoint.UTC); }))
            {
                // The trip's message count becomes its build points.
                yield return new ReportTrip(trip.MaxSpeed, trip.Distance, trip.Messages.Length, trip.StartTrackPoint, trip.EndTrackPoint, trip.IdlePreviousTrip);
            }
        }

        public virtual IEnumerable<ReportTrip> GroupReportTrips(IEnumerable<ReportTrip> trips, DateGrouping grouping)
        {
            IEnumerable<ReportTrip> retVal = null;

            // Only Day and Week are handled; any other grouping returns null, so callers must
            // check the result before enumerating it.
            if (grouping == DateGrouping.Day)
            {
                retVal = m_GroupTripsByDay(trips);
            }
            else if (grouping == DateGrouping.Week)
            {
                retVal = m_GroupByWeek(trips);
            }

            return retVal;
        }

        private IEnumerable<ReportTrip> m_GroupTripsByDay(IEnumerable<ReportTrip> trips)
        {
            // Keyed by the local calendar date of each trip's start, so a trip that crosses local
            // midnight counts wholly toward the day it began.
            Dictionary<DateTime, ReportTrip> lst = new Dictionary<DateTime, ReportTrip>();
            foreach (ReportTrip trip in trips)
            {
                DateTime dtLocal = GetLocalDateTime(trip.MinTime);
                if (lst.ContainsKey(dtLocal.Date) == false)
                {
                    /// BuildPoints = messages
                    lst[dtLocal.Date] = new ReportTrip(trip.MaxSpeed, trip.Distance, trip.BuildPoints, trip.StartTrackPoint, trip.EndTrackPoint, trip.IdlePreviousTrip);
                }
                else
                {
                    ReportTrip rt = lst[dtLocal.Date];
                    // Extend returns a new value, so the merged summary must be stored back into
                    // the dictionary; the merge sums distance, points and travel time and widens
                    // the start and end.
                    rt = rt.Extend(trip);
                    lst[dtLocal.Date] = rt;
                }
            }

            return lst.Values;
        }

        private IEnumerable<ReportTrip> m_GroupByWeek(IEnumerable<ReportTrip> trips)
        {
            /// group by weeks
            ReportTrip? weekSummary = null;

            DateTime dtWeekStart = DateTime.MinValue;
            // Days are summarized first, so each week is built from day summaries rather than from
            // single trips.
            foreach (ReportTrip trip in m_GroupTripsByDay(trips))
            {
                DateTime dtStartLocal = GetLocalDateTime(trip.StartTrackPoint.UTC);
                
                int dayOfWeek = (int)dtStartLocal.DayOfWeek;
                // DayOfWeek numbers Sunday as 0; mapping it to 7 makes the week run from Monday to
                // Sunday.
                dayOfWeek = (dayOfWeek == 0) ? 7 : dayOfWeek; // Sunday = +7

                // A new week starts when the day's Monday (Monday = 1 through Sunday = 7) is not
                // the Monday of the summary's week, so days of weeks further apart are not merged
                // either. Days arrive already grouped, one summary per local date, in the order
                // the day grouping yields them.
                DateTime dtMonday = dtStartLocal.Date.AddDays(1 - dayOfWeek);
                // Example: a Wednesday (3) gives AddDays(-2) and a Sunday (7) gives AddDays(-6);
                // both land on the same Monday and merge, while a day under a different Monday
                // yields the finished week and starts a new one.
                if (weekSummary == null || dtMonday != dtWeekStart)
                {
                    if (weekSummary != null)
                        yield return weekSummary.Value;

                    weekSummary = trip;
                }
                else
                {
                    weekSummary = weekSummary.Value.Extend(trip);
                }

                // Remembers this day's Monday so the next day can be compared with it.
                dtWeekStart = dtMonday;
            }

            // Yields the last open week; empty input yields nothing.
            if (weekSummary != null)
                yield return weekSummary.Value;
        }

        public void WriteTrip(XmlWriter writer, ReportTrip trip)
        {
            // The public entry always writes trips without addresses; reverse geocoding runs only
            // when a subclass or override passes true.
            WriteTrip(writer, trip, false);
        }

        protected virtual void WriteTrip(XmlWriter writer, ReportTrip trip, bool bWithAddress)
        {

            writer.WriteStartElement("Trip");

            // Idle gap before this trip, written as a TS element.
            writer.WriteStartElement("IdleTimePrev");
            WriteTimeSpan(writer, trip.IdlePreviousTrip);
            writer.WriteEndElement();
            
            /// Start
            writer.WriteStartElement("Start");

            writer.WriteStartElement("Date");
            // The start time comes from MinTime, turned into report local time and written with
            // the culture's short date and short time patterns.
            DateTime dtLocal = GetLocalDateTime(trip.MinTime);
            writer.WriteAttributeString("Date", dtLocal.ToString("d", this.Format));
            writer.WriteAttributeString("Time", dtLocal.ToString("t", this.Format));
            writer.WriteEndElement();

            writer.WriteStartElement("WeekDay");
            writer.WriteString(this.GetWeekDayName(GetLocalDateTime(trip.MinTime)));
            writer.WriteEndElement();

            // Coordinates of the trip's first point.
            this.WritePosition(writer, trip.StartTrackPoint);
            
            // Reverse geocode address
            if ( bWithAddress )
            {
                // One geocoder call per point, so writing addresses makes two lookups per trip.
                this.WriteAddress(writer, trip.StartTrackPoint);
            }
            

            writer.WriteEndElement();

            /// Stop
            writer.WriteStartElement("Stop");
            /// Date & time
            writer.WriteStartElement("Date");
            // The stop time comes from MaxTime, the UTC time of the end point.
            dtLocal = GetLocalDateTime(trip.MaxTime);
            writer.WriteAttributeString("Date", dtLocal.ToString("d", this.Format));
            writer.WriteAttributeString("Time", dtLocal.ToString("t", this.Format));
            writer.WriteEndElement();

            /// Weekday
            writer.WriteStartElement("WeekDay");
            writer.WriteString(this.GetWeekDayName(GetLocalDateTime(trip.MaxTime)));
            writer.WriteEndElement();

            /// Position
            this.WritePosition(writer, trip.EndTrackPoint);

            // Reverse geocode address
            if ( bWithAddress )
            {
                this.WriteAddress(writer, trip.EndTrackPoint);
            }
            

            writer.WriteEndElement();


            /// Distance
            Measure distance = this.GetLocaleMeasure("TRACK_DISTANCE", trip.Distance);
            // Distance is converted with the locale's TRACK_DISTANCE rule and the speeds below
            // with REPORT_SPEED; without a locale the raw numbers are written.
            this.WriteLocalizedMeasure(writer, distance, "Distance");

            /// Travel time
            writer.WriteStartElement("TravelTime");
            // Summed moving time; for a merged summary this excludes the gaps between trips.
            this.WriteTimeSpan(writer, trip.TravelTime);
            writer.WriteEndElement();

            /// Speed
            writer.WriteStartElement("Speed");
            /// avg
            Measure avg = this.GetLocaleMeasure("REPORT_SPEED", trip.AvgSpeed);
            // Average speed over travel time, not over the whole span.
            this.WriteLocalizedMeasure(writer, avg, "Avg");
            /// Max
            Measure max = this.GetLocaleMeasure("REPORT_SPEED", trip.MaxSpeed);
            this.WriteLocalizedMeasure(writer, max, "Max");

            writer.WriteEndElement();

            /// Idle
            writer.WriteStartElement("IdleTime");
            // Total span minus travel time.
            WriteTimeSpan(writer, trip.IdleTime);
            writer.WriteEndElement();

            /// Total time
            writer.WriteStartElement("TotalTime");
            this.WriteTimeSpan(writer, trip.TotalTime);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        protected virtual void WritePosition(XmlWriter writer, TrackPoint tp)
        {
            writer.WriteStartElement("Position");
            writer.WriteStartAttribute("GPSFix");
            // GPSFix is true only when both coordinates are non-zero.
            writer.WriteValue(tp.Position.Latitude != 0 && tp.Position.Longitude != 0);
            writer.WriteEndAttribute();

            writer.WriteStartElement("Latitude");
            // Six decimals in the report culture, then any comma becomes a dot, so a comma-decimal
            // culture writes 59,123456 as 59.123456.
            writer.WriteString(String.Format(Format, "{0:N6}", tp.Position.Latitude).Replace(',', '.'));
            writer.WriteEndElement();

            writer.WriteStartElement("Longitude");
            writer.WriteString(String.Format(Format, "{0:N6}", tp.Position.Longitude).Replace(',', '.'));
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        protected virtual void WriteAddress(XmlWriter writer, TrackPoint tp)
        {
            // Starts as an empty result so an Address element is still written when the geocoder
            // is missing or throws.
            ReverseGeocodeResult geocodeResult = new ReverseGeocodeResult();
            try
            {
                if (Geocoder != null)
                {
                    List<Position> posList = new List<Position>();
                    posList.Add(tp.Position);
                    geocodeResult = Geocoder.ReverseGeocode(posList);
                }
            }
            catch (Exception exc)
            {
                // The error is logged and swallowed; the report goes on with an empty address.
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Error reverse geocode TrackPoint = {0}", tp);
            }

            // Default location from an empty builder, used when no location came back.
            LocationBuilder LocBuilder = new LocationBuilder();
            Location loc = LocBuilder.ToLocation();
            if (geocodeResult.Locations != null && geocodeResult.Locations.Count > 0)
                loc = geocodeResult.Locations[0];

            writer.WriteStartElement("Address");
            // Valid is True only when a first location exists and its formatted text is not empty;
            // the text goes into a nested Address element either way.
            writer.WriteAttributeString("Valid", ((geocodeResult.Locations != null && geocodeResult.Locations.Count > 0 && geocodeResult.Locations[0].FormattedResult != string.Empty)).ToString());
            writer.WriteStartElement("Address");
            writer.WriteString(loc.FormattedResult);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        protected virtual void WriteTimeSpan(XmlWriter writer, TimeSpan ts)
        {
            // Writes the components, not totals: 1 day, 2 hours, 5 minutes and 9 seconds gives
            // Days="1", Houres="02", Minutes="05", Seconds="09".
            writer.WriteStartElement("TS");
            writer.WriteAttributeString("Days", ts.Days.ToString(NumberFormatInfo.InvariantInfo));
            writer.WriteAttributeString("Houres", ts.Hours.ToString("00", NumberFormatInfo.InvariantInfo));
            writer.WriteAttributeString("Minutes", ts.Minutes.ToString("00", NumberFormatInfo.InvariantInfo));
            writer.WriteAttributeString("Seconds", ts.Seconds.ToString("00", NumberFormatInfo.InvariantInfo));
            writer.WriteEndElement();
        }

        protected void WriteDateSpan(XmlWriter writer, DateTime dtFrom, DateTime dtTo)
        {
            // Times are written as given here, without passing through GetLocalDateTime.
            writer.WriteStartElement("Start");
            this.WriteDate(writer, dtFrom);
            writer.WriteEndElement();

            writer.WriteStartElement("Stop");
            this.WriteDate(writer, dtTo);
            writer.WriteEndElement();
        }

        protected void WriteDate(XmlWriter writer, DateTime dt)
        {
            writer.WriteStartElement("Date");
            // G is the general date and time, followed by the long date (D), short date (d) and
            // short time (t), all in the report culture.
            writer.WriteString(dt.ToString("G", this.Format));
            writer.WriteEndElement();

            writer.WriteStartElement("LongDate");
            writer.WriteString(dt.ToString("D", this.Format));
            writer.WriteEndElement();

            writer.WriteStartElement("ShortDate");
            writer.WriteString(dt.ToString("d", this.Format));
            writer.WriteEndElement();

            writer.WriteStartElement("ShortTime");
            writer.WriteString(dt.ToString("t", this.Format));
            writer.WriteEndElement();
        }

        protected virtual void WriteLocalizedMeasure(XmlWriter writer, Measure measure, string strElementName)
        {
            writer.WriteStartElement(strElementName);
            // The unit symbol is translated through the locale's Units language module when a
            // locale exists.
            writer.WriteAttributeString("Unit", (this.Locale != null) ? this.Locale.Lang["Units"].Server[measure.Unit.Symbol] : measure.Unit.Symbol);

            // Values under 1, including zero and negatives, get one fixed decimal, so 0.46 becomes
            // 0.5; larger values use the measure's own format string, always with a dot decimal
            // separator.
            if (measure.Value < 1)
            {
                /// Rough conversion
                writer.WriteValue(String.Format(NumberFormatInfo.InvariantInfo, "{0:0.0}", measure.Value));
            }
            else
            {
                writer.WriteValue(String.Format(NumberFormatInfo.InvariantInfo, "{0:" + measure.FormatString + "}", measure.Value));
            }
            writer.WriteEndElement();
        }

        protected virtual Locale Locale
        {
            get
            {
                return m_locale;
            }
        }

        protected virtual Measure GetLocaleMeasure(string strMeasureKey, double dblValue)
        {
            // Without a locale the value passes through unconverted with an empty unit and an
            // empty format string.
            Measure measure = new Measure(dblValue, new Unit(), String.Empty);
            if (this.Locale != null)
                measure = this.Locale.Measurement.Convert(strMeasureKey, dblValue);

            return measure;
        }

        protected virtual string Translate(string strLanguageLey, string strLangModule)
        {
            // Without a locale the key itself is returned as the text.
            string strValue = strLanguageLey;
            if (this.Locale != null)
            {
                // A null module falls back to the Reports language module.
                if (strLangModule == null)
                    strLangModule = "Reports";

                // The server language part or "Reports"
                strValue = this.Locale.Lang[strLangModule].Server[strLanguageLey];
            }

            return strValue;
        }

        protected virtual string GetWeekDayName(DateTime dtLocal)
        {
            string strDayLabel = dtLocal.ToString("dddd", this.Format);
            // Full day name in the report culture with its first letter upper-cased, so lundi
            // becomes Lundi.
            strDayLabel = strDayLabel.Substring(0, 1).ToUpper() + strDayLabel.Remove(0, 1);
            return strDayLabel;
        }

        /// <summary>
        /// If a locale is used it will use the timezone, else fallback to offset
        /// </summary>
        /// <param name="dtUTC"></param>
        /// <returns></returns>
        protected virtual DateTime GetLocalDateTime(DateTime dtUTC)
        {
            DateTime dtLoc = DateTime.Now;
            if (this.Locale != null)
            {
                // The locale's time zone applies its own rules to each UTC time.
                dtLoc = this.Locale.TimeZone.ToLocalTime(dtUTC);
            }
            else
            {
                // This warning is logged on every call without a locale, so it repeats once per
                // converted time.
                m_nlog.Warn("No timezone used for report. Fallback to old UTC offset");
                // Adds the stored offset; with minus two hours stored, a 10:00 UTC time is written
                // as 08:00.
                dtLoc = dtUTC.Add(m_tsLocalTimeOffset);
            }

            return dtLoc;
        }

        public IFormatProvider Format
        {
            get
            {
                if (m_culture == null)
                {
                    m_nlog.Warn("No culture. Fall back to invariant");
                    // The fallback is stored, so the warning appears only once per instance.
                    m_culture = CultureInfo.InvariantCulture;
                }
                return m_culture;
            }
        }

        public virtual string RawXml
        {
            get
            {
                // InnerXml of the root navigator holds the whole generated document; each read
                // regenerates it.
                return this.XPathNavigator.InnerXml;
            }
        }

        public virtual XPathDocument XPathDocument
        {
            get
            {
                // Every read runs WriteXml again into a new in-memory buffer, so repeated reads
                // pay for a full rewrite each time.
                using (MemoryStream mem = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = System.Text.Encoding.UTF8;
                    // Disposing the writer at the end of this block flushes it before the stream
                    // is rewound and parsed.
                    using (XmlWriter xmlOut = XmlWriter.Create(mem, settings))
                    {
                        DateTime dtStart = DateTime.Now;
                        this.WriteXml(xmlOut);
                        // Elapsed wall-clock time of WriteXml alone, logged in milliseconds.
                        TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dtStart.Ticks);

                        m_nlog.Info("Generated ReportSource = {0} in {1}ms", this, ts.TotalMilliseconds);
                    }
                    // Rewinds so the parser reads from the start; XPathDocument loads the whole
                    // stream before the buffer is disposed.
                    mem.Position = 0;

                    m_XPathDoc = new XPathDocument(mem);
                }
                return m_XPathDoc;
            }
        }

        public XPathNavigator XPathNavigator
        {
            get
            {
                // A new navigator over a freshly generated document on each read.
                m_XPathNav = this.XPathDocument.CreateNavigator();
                return m_XPathNav;
            }
        }
    } // Class definition

    /// <summary>
    /// A single trip or a merged summary: the extremes, the sums and the endpoints, plus the list
    /// of trips it was built from.
    /// </summary>
    public struct ReportTrip 
    {
        private double m_dblTotDistance;
        private double m_dblMaxSpeed;
        /// <summary>
        /// Number of messages behind the trip, summed when trips merge.
        /// </summary>
        private long m_lngBuildPoints;
        /// <summary>
        /// Stored rather than derived, so merges can sum moving time apart from the overall span.
        /// </summary>
        private TimeSpan m_tsTravelTime;
        private TrackPoint m_tpStart;
        private TrackPoint m_tpEnd;
        private TimeSpan m_tsIdlePrev;
        /// <summary>
        /// Trips this value was built from; a freshly built single trip lists itself.
        /// </summary>
        private List<ReportTrip> m_buildTrip;

        private System.Threading.ReaderWriterLock m_oSync;

        public ReportTrip(double dblMaxSpeed, double dblDistance, long lngBuildPoints, TrackPoint tpStart, TrackPoint tpEnd, TimeSpan tsIdlePrev)
        {
            m_oSync = new System.Threading.ReaderWriterLock();

            m_dblMaxSpeed = dblMaxSpeed;
            m_dblTotDistance = dblDistance;
            m_lngBuildPoints = lngBuildPoints;
            m_tpStart = tpStart;
            m_tpEnd = tpEnd;
            // The travel time of a single trip is its whole span from first to last point.
            m_tsTravelTime = new TimeSpan(tpEnd.UTC.Ticks - tpStart.UTC.Ticks);
            m_tsIdlePrev = tsIdlePrev;
            m_buildTrip = new List<ReportTrip>();
            // All fields are set before this line, so the copy stored in the list carries the same
            // data.
            m_buildTrip.Add(this);
        }

        /// <summary>
        /// Used by Extend; the idle time before the trip starts at zero for merged summaries.
        /// </summary>
        internal ReportTrip(double dblMaxSpeed, double dblDistance, long lngBuildPoints, TimeSpan tsTravelTime, TrackPoint tpStart, TrackPoint tpEnd, List<ReportTrip> innerTrips)
        {
            m_oSync = new System.Threading.ReaderWriterLock();
            m_dblMaxSpeed = dblMaxSpeed;
            m_dblTotDistance = dblDistance;
            m_lngBuildPoints = lngBuildPoints;
            m_tpStart = tpStart;
            m_tpEnd = tpEnd;
            m_tsTravelTime = tsTravelTime;
            m_tsIdlePrev = new TimeSpan();
            m_buildTrip = innerTrips;
        }

        /// <summary>
        /// Extend current with values from supplied
        /// </summary>
        /// <param name="trip"></param>
        /// <returns></returns>
        public ReportTrip Extend(ReportTrip trip)
        {
            // Example: trips from 08:00 to 08:30 and from 09:00 to 09:20 merge to a start of
            // 08:00, an end of 09:20 and 50 minutes of travel, so TotalTime is 80 minutes and
            // IdleTime is 30.
            double dblTotDistance = m_dblTotDistance + trip.Distance;
            TimeSpan tsTraveltime = m_tsTravelTime.Add(trip.TravelTime);
            long lngMsgNum = m_lngBuildPoints + trip.BuildPoints;

            double dblMaxSpeed = m_dblMaxSpeed;
            if (m_dblMaxSpeed < trip.MaxSpeed)
                dblMaxSpeed = trip.MaxSpeed;

            TrackPoint tpStart = m_tpStart;
            // The earlier start and the later end win, so the order in which trips merge does not
            // change the span.
            if (m_tpStart.UTC > trip.MinTime)
                tpStart = trip.StartTrackPoint;

            TrackPoint tpEnd = m_tpEnd;
            if (m_tpEnd.UTC < trip.MaxTime)
                tpEnd = trip.EndTrackPoint;

            // Copies this trip's list before appending, so neither input's InnerTrips changes.
            List<ReportTrip> innerTrips = new List<ReportTrip>(m_buildTrip);
            innerTrips.AddRange(trip.InnerTrips);

            return new ReportTrip(dblMaxSpeed, dblTotDistance, lngMsgNum, tsTraveltime, tpStart, tpEnd, innerTrips);
        }

        public System.DateTime MaxTime
        {
            get
            {
                // A null end point gives DateTime.MinValue instead of throwing; MinTime below does
                // the same for the start.
                return (m_tpEnd != null) ? m_tpEnd.UTC : DateTime.MinValue;
            }
        }

        public System.DateTime MinTime
        {
            get
            {
                return (m_tpStart != null) ? m_tpStart.UTC : DateTime.MinValue;
            }
        }

        public TrackPoint StartTrackPoint
        {
            get
            {
                return m_tpStart;
            }
        }

        public TrackPoint EndTrackPoint
        {
            get
            {
                return m_tpEnd;
            }
        }

        public double Distance
        {
            get
            {
                return m_dblTotDistance;
            }
        }

        public double AvgSpeed
        {
            get
            {
                // Distance per second of travel time, so 1000 over 100 s gives 10; zero travel
                // time yields NaN or infinity, which is reported as 0.
                double avgSpeed = m_dblTotDistance / this.TravelTime.TotalSeconds;
                return (double.IsNaN(avgSpeed) || double.IsInfinity(avgSpeed)) ? 0 : avgSpeed;
            }
        }

        public double MaxSpeed
        {
            get
            {
                return m_dblMaxSpeed;
            }
        }

        public long BuildPoints
        {
            get
            {
                return m_lngBuildPoints;
            }
        }

        public System.TimeSpan TravelTime
        {
            get
            {
                return m_tsTravelTime;
            }
        }

        public System.TimeSpan IdleTime
        {
            get
            {
                // Time inside the span not counted as travel, i.e. the gaps between merged trips;
                // zero for a single trip.
                return this.TotalTime.Subtract(this.TravelTime);
            }
        }

        public System.TimeSpan TotalTime
        {
            get
            {
                TimeSpan tsTotalTime = new TimeSpan();
                // Span between the start and end points, or zero when the end point is null.
                if ( m_tpEnd != null && m_tpEnd != null )
                    return new TimeSpan(m_tpEnd.UTC.Ticks - m_tpStart.UTC.Ticks);

                return tsTotalTime;
            }
        }

        public System.TimeSpan IdlePreviousTrip
        {
            get
            {
                return m_tsIdlePrev;
            }
        }

        public IEnumerable<ReportTrip> InnerTrips
        {
            get
            {
                return m_buildTrip;
            }
        }

        public override string ToString()
        {
            // Start and end UTC times separated by a comma, left empty for missing points.
            return String.Format("{0}, {1}", (m_tpStart != null) ? (object)m_tpStart.UTC : null, (m_tpEnd != null) ? (object)m_tpEnd.UTC : "");
        }

        public override bool Equals(object obj)
        {
            bool bEquals = false;
            // Two trips count as equal when their GetHashCode values match.
            if ( obj is ReportTrip )
            {
                bEquals = (this.GetHashCode() == ((ReportTrip)obj).GetHashCode());
            }
            return bEquals;
        }

        public override int GetHashCode()
        {
            // Concatenates the string forms of the endpoints, build points, distance, speeds and
            // times, then hashes that string.
            string strHashMe = ((StartTrackPoint != null) ? StartTrackPoint.ToString() : String.Empty) +
                ((EndTrackPoint != null) ? EndTrackPoint.ToString(): String.Empty) +
            BuildPoints.ToString() +
            Distance.ToString() +
            AvgSpeed.ToString() +
            MaxSpeed.ToString() +
            IdleTime.Ticks.ToString() +
            TotalTime.Ticks.ToString();

            return strHashMe.GetHashCode();
        }
    }
}
