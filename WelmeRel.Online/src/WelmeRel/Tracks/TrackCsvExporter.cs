/*
 * Writes the selected tracks to a stream as delimited text, with one line per gate message. Export
 * writes a header row. Then, for each track info loaded by the base class, it builds a prefix from
 * the track's id, bounding box, owner id and username, and passes each message with that prefix to
 * m_WriteRecord. Each record is written one message late, so its line can carry the distance to
 * the next point. The optional locale picks the separator and the number culture, and decides
 * whether values are localized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Message;
using System.IO;
using WelmeRel.Online.Message;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Functional.Linq;

namespace WelmeRel.Tracks
{
    public class TrackCsvExporter : TrackExporter
    {
        /// <summary>
        /// When null, output uses a comma separator, the base class number format, unlocalized
        /// values, and header names that include units.
        /// </summary>
        private readonly Locale m_locale;
        /// <summary>
        /// Created in Export only if Fields contains "Address". m_WriteRecord reverse geocodes only
        /// when it is set.
        /// </summary>
        private Geocoder m_geocoder;

        public TrackCsvExporter(ITrackInfoReader trackInfoReader, IGateMessageReader messageReader)
            : this(trackInfoReader, messageReader, null) { }

        /// <param name="locale">The locale used for formatting values on export. Use null to export to the inner (default) format.</param>
        public TrackCsvExporter(ITrackInfoReader trackInfoReader, IGateMessageReader messageReader, Locale locale)
            : base(trackInfoReader, messageReader)
        {
            m_locale = locale;
        }

        /// <summary>
        /// Built on the first use of TrackDataFormat and reused for the exporter's lifetime.
        /// </summary>
        System.Globalization.CultureInfo m_cultureInfo;
        protected override IFormatProvider TrackDataFormat
        {
            get
            {
                if (m_cultureInfo == null)
                {
                    // Without a locale the base format is reused, which gives six decimals, a dot
                    // as decimal separator and no grouping.
                    if (m_locale == null)
                        m_cultureInfo = (System.Globalization.CultureInfo)base.TrackDataFormat;
                    else
                    {
                        // A fresh culture built from the locale's name is modified, so the
                        // locale's own CultureInfo keeps its settings. Only the decimal count
                        // changes; separators and grouping follow that culture.
                        m_cultureInfo = new System.Globalization.CultureInfo(m_locale.CultureInfo.Name);
                        m_cultureInfo.NumberFormat.NumberDecimalDigits = 6;
                    }
                }
                return m_cultureInfo;
            }
        }

        protected string Separator
        {
            get
            {
                string separator = ",";
                // A locale's list separator replaces the comma, so every join and every
                // m_escapeSeparator check uses the same text.
                if (m_locale != null) separator = m_locale.CultureInfo.TextInfo.ListSeparator;
                return separator;
            }
        }

        protected object LocalizeValue(object value)
        {
            return LocalizeValue(value, null); 
        }

        /// <summary>
        /// Returns the value unchanged when no locale is set or the value is null, and otherwise
        /// returns the locale's formatted, trimmed string. strKey selects the localization key and
        /// may be null. A string ignores format specifiers such as N, so a localized result is
        /// written exactly as the locale produced it.
        /// </summary>
        protected object LocalizeValue(object value, string strKey)
        {
            object ret = value;
            if (m_locale != null && value != null)
            {
                string strValue = m_locale.LocalizeValue(strKey, value, value.GetType(), new FormatOptions(false, true));
                ret = (strValue != null) ? strValue.Trim() : strValue;
            }
            return ret;
        }
        public override void Export(Stream stream)
        {
            // Disposing the writer also disposes the caller's stream. Encoding.UTF8 writes its
            // byte order mark at the start of the output.
            using (TextWriter tw = new StreamWriter(stream, System.Text.Encoding.UTF8))
            {
                // One args instance with a zero byte count is passed for every chunk.
                ExporterEventArgs exportedEvent = new ExporterEventArgs(0);
                // Caches usernames by owner id, so each user is loaded once per export.
                Dictionary<int, string> dUsernames = new Dictionary<int, string>();

                // First row
                string[] headers2 = new string[] { 
                    "track_info_id",
                    "min_longitude",
                    "max_longitude",
                    "min_latitude",
                    "max_latitude",
                    "min_altitude",
                    "max_altitude",
                    "user_id",
                    "username",
                    "track_data_id",
                    "longitude" ,
                    "latitude",
                    "altitude",
                    "ground_speed (M/S)",
                    "heading",
                    "utc_time_stamp",
                    "distance_next (meters)",
                    "valid"};

                string[] headers = new string[] { 
                    "track_info_id",
                    "min_longitude",
                    "max_longitude",
                    "min_latitude",
                    "max_latitude",
                    "min_altitude",
                    "max_altitude",
                    "user_id",
                    "username",
                    "track_data_id",
                    "longitude" ,
                    "latitude",
                    "altitude",
                    "ground_speed",
                    "heading",
                    "utc_time_stamp",
                    "distance_next",
                    "valid"};

                // Without a locale, the headers state the units for speed and distance. With a
                // locale, those values go through LocalizeValue and the plain names are used.
                string strFields = m_locale == null ? 
                    string.Join(Separator, headers2) : 
                    string.Join(Separator, headers);

                // Each requested field may add a header column. A known message field gives its
                // name, plus its unit when no locale is set. Address gives a literal column. Any
                // other name adds no header column.
                if (Fields != null)
                {
                    if (Fields.Contains("Address"))
                    {
                        GeocoderFactory geocoderFactory = new GeocoderFactory();
                        // The geocoder is chosen by the current session's application id, so
                        // Export needs a current session whenever Address is requested.
                        m_geocoder = geocoderFactory.GetGeocoderByApplicationId(Session.CurrentSession.ApplicationID);
                    }

                    MessageFieldReader mfr = MessageFieldReader.GetReader();
                    foreach (string strField in Fields)
                    {
                        MessageField? mf = mfr.FindMessageField(strField, MessageNamespace.GetDefaultNamespace());
                        if (mf != null)
                            strFields += (m_locale == null ? 
                                string.Format(Separator + "{0} ({1})", mf.Value.Name, mf.Value.UnitName) : 
                                string.Format(Separator + "{0}", mf.Value.Name));
                        else if (strField.Equals("Address")) 
                            strFields += Separator + strField;
                    }
                }

                tw.WriteLine(strFields);

                // Each track info yields its own block of lines and one ChunkExported event.
                foreach (TrackInfoBag ti in GetTrackInfos())
                {
                    // Username
                    string strUsername = string.Empty;
                    int iOwnerId = ti.OwnerId;

                    if (dUsernames.ContainsKey(iOwnerId))
                        strUsername = dUsernames[iOwnerId];
                    else
                    {
                        strUsername = m_ResolveUsername(iOwnerId);
                        dUsernames[iOwnerId] = strUsername;
                    }

                    // Static values of Track_info
                    int iTrackInfoId = ti.ID;
                    string strLine;
                    // The prefix is built once per track and reused for every record. Each value
                    // is formatted with TrackDataFormat and quoted if it contains the separator.
                    // Without a locale, a bounding box value of 12.5 becomes 12.500000.
                    strLine = m_escapeSeparator(string.Format(TrackDataFormat, "{0}", iTrackInfoId)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", ti.BoundingBox.MinX)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", ti.BoundingBox.MaxX)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", ti.BoundingBox.MinY)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", ti.BoundingBox.MaxY)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", ti.BoundingBox.MinZ)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", ti.BoundingBox.MaxZ)) + Separator;
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0}", ti.OwnerId)) + Separator;
                    // The username closes the prefix without a trailing separator; m_WriteRecord
                    // adds that separator when it joins the line.
                    strLine += m_escapeSeparator(string.Format(TrackDataFormat, "{0}", strUsername));
                    
                    // Track and fields
                    long lRow = 0;
                    GateMessage messageCurrent = null;
                    GateMessage messagePrevious = null;
                    TrackPoint trackPointPrevious = null;
                    double dDistNext = 0;

                    foreach (GateMessage gm in GetMessageData(iTrackInfoId, ti.OwnerId))
                    {
                        messageCurrent = gm;

                        // Distance is measured from the last message that had a point, skipping
                        // messages without one. When the current message has no point, dDistNext
                        // keeps its last value.
                        if (messageCurrent.TrackPoint != null && (trackPointPrevious != null))
                        {
                            dDistNext = trackPointPrevious.Position.Distance(messageCurrent.TrackPoint.Position);
                        }

                        // Take messages A, B and C, all with points. At A nothing is written. At
                        // B, A is written with the distance A to B. At C, B is written with the
                        // distance B to C. After the loop, C is written with 0. lRow numbers them
                        // 1, 2 and 3.
                        if (messagePrevious != null)
                            m_WriteRecord(messagePrevious, strLine, ++lRow, dDistNext, tw, TrackDataFormat);

                        if (messageCurrent.TrackPoint != null) 
                            trackPointPrevious = messageCurrent.TrackPoint;

                        messagePrevious = messageCurrent;
                    }

                    // The last message has no next point, so it gets a distance of 0. A track with
                    // no messages writes no lines.
                    if (messagePrevious != null)
                        m_WriteRecord(messagePrevious, strLine, ++lRow, 0 , tw, TrackDataFormat);

                    OnChunkExported(exportedEvent);
                }
            }
        }

        /// <summary>
        /// Loads the user record for the id on every call, so callers go through the dUsernames
        /// cache.
        /// </summary>
        private string m_ResolveUsername(int iUserId)
        {
            User u = new User();
            u.LoadByID(iUserId);
            return u.Username;
        }

        /// <summary>
        /// Wraps the text in double quotes when it contains the current separator, so the value
        /// stays in one column. Any other text is returned as is.
        /// </summary>
        private string m_escapeSeparator(string strInput)
        {
            if (strInput.Contains(Separator))
                strInput = "\"" + strInput + "\"";

            return strInput;
        }

        /// <summary>
        /// Writes one line: the track prefix, then the nine track point columns, then one column
        /// for each requested field.
        /// </summary>
        private void m_WriteRecord(GateMessage msg, string strTrackInfo, long iIndex, double dDistNext, TextWriter tw, IFormatProvider format)
        {
            TrackPoint tp = msg.TrackPoint;
            string strTrackData = string.Empty;

            if (tp == null)
            {
                // A message without a track point gets nine empty columns. All arguments are empty
                // strings, so the format specifiers have no effect and the result is just eight
                // separators.
                strTrackData = string.Format(format, "{0}" + Separator + "{1:N}" + Separator + "{2:N}" + Separator + "{3:N}" + Separator + "{4:N}" + Separator + "{5:N}" + Separator + "{6:s}" + Separator + "{7:N}" + Separator + "{8}", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else
            {
                // The point id is always written in invariant form and is never quoted.
                strTrackData = tp.ID.ToString(System.Globalization.CultureInfo.InvariantCulture) + Separator;
                
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", tp.Position.Longitude)) + Separator;
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", tp.Position.Latitude)) + Separator;
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", tp.Position.Altitude)) + Separator;
                // With a locale set, ground speed and distance are localized under their keys.
                // Without one they stay numbers, and N gives them six decimals.
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", LocalizeValue(tp.Velocity.GroundSpeed, "SIGNAL_SPEED"))) + Separator;
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", tp.Velocity.Heading)) + Separator;
                // Without a locale, the s specifier writes the time in the sortable ISO 8601
                // pattern. With a locale, the localized string is written instead.
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:s}", LocalizeValue(tp.UTC))) + Separator;
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0:N}", LocalizeValue(dDistNext, "TRACK_DISTANCE"))) + Separator;
                strTrackData += m_escapeSeparator(string.Format(TrackDataFormat, "{0}", tp.Valid));
            }

            if (Fields != null)
            {
                // Records are indexed by field name; if a name repeats, the last record wins.
                Dictionary<string, GateMessageRecord> dRecords = new Dictionary<string, GateMessageRecord>();

                foreach (GateMessageRecord gmr in msg.Records)
                    dRecords[gmr.Field.Name] = gmr;

                string strFields = string.Empty;
                // Every requested field adds exactly one separator whether or not a value follows,
                // so the columns stay in the order of the requested field list.
                foreach (string field in Fields)
                {
                    GateMessageRecord rec  = null;
                    // A found record is written when msg.GetRecord also finds it or when the
                    // record is marked SaveChangesOnly. Otherwise the column is left empty.
                    if (dRecords.TryGetValue(field, out rec))
                   {
                       bool existsInSource = msg.GetRecord(field) != null;
                       if (existsInSource)
                       {
                           strFields += Separator + m_escapeSeparator(string.Format(format, "{0}", rec.RecordData.Data));
                       }
                       else if (rec.SaveChangesOnly)
                       {
                           strFields += Separator + m_escapeSeparator(string.Format(format, "{0}", rec.RecordData.Data));
                       }
                       else
                           strFields += Separator;
                   }
                   else if (field.Equals("Address"))
                   {
                       strFields += Separator;
                       // The address is looked up only for a valid point when a geocoder exists.
                       // The first returned location is written in quotes; otherwise the column
                       // stays empty.
                       if (tp != null && tp.Valid && m_geocoder != null)
                       {
                           var ret = m_geocoder.ReverseGeocode(new System.Collections.Generic.List<Position>() { tp.Position });
                           if (ret.Locations.Count > 0)
                               strFields += "\"" + ret.Locations[0] + "\"";
                       }
                   }
                   else
                       strFields += Separator;
                }

                // strFields already starts each of its columns with a separator, so only one
                // separator is added between the prefix and the track data.
                string strLine = string.Format("{0}" + Separator + "{1}{2}", strTrackInfo, strTrackData, strFields);
                tw.WriteLine(strLine);
            }
            else
            {
                string strLine = string.Format("{0}" + Separator + "{1}", strTrackInfo, strTrackData);
                tw.WriteLine(strLine);
            }
        }
    }
}
