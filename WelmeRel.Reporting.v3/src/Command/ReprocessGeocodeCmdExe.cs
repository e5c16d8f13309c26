/*
 * Runs a "_ReprocessGeocode" command. DoProcessSentence collects the parameters from the named
 * value sentences into fields, and Commit then validates them and reads the report data provider's
 * columns. Commit walks the From to To range in one-day windows for each requested user, reverse
 * geocodes every returned record position, and writes the chosen location text back to the report
 * data store. Updates are batched per user and window and flushed after each batch, and progress
 * is reported once per pair. Begin and Rollback do nothing.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;

using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Reporting.v3.Provider;

using NLog;

namespace WelmeRel.Reporting.v3.Command
{
    [Loadable(Installable = true, Description = "_ReprocessGeocode executor.")]
    public class ReprocessGeocodeCmdExe : OutgoingSystemCmd
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These fields are filled by DoProcessSentence and read by Commit. The zero and MinValue
        /// defaults mean "not supplied", and Commit rejects them.
        /// </summary>
        private int m_iApplicationID = 0;
        private int m_iReportDataProviderID = 0;
        private List<int> m_lstEventRuleIDs = new List<int>();
        private List<int> m_lstUserIDs = new List<int>();
        private DateTime m_dtFrom;
        private DateTime m_dtTo;

        /// <summary>
        /// This must equal the command name the builder passes to its base, "_ReprocessGeocode".
        /// </summary>
        public override string Name
        {
            get { return "_ReprocessGeocode"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceAsync; }
        }

        /// <summary>
        /// Sentences that are not named values, and names that match no case, are ignored, so
        /// sentence order does not matter.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                switch (frval.Name)
                {
                    case "ApplicationID":
                        // When TryParse fails the field is set to 0, which Commit then rejects as
                        // invalid.
                        int.TryParse(frval.Value, out m_iApplicationID);
                        break;
                    case "ReportDataProviderID":
                        int.TryParse(frval.Value, out m_iReportDataProviderID);
                        break;
                    case "From":
                        long lFromTicks = 0;
                        // Unparsable ticks become MinValue, which Commit rejects. Parsed ticks are
                        // read as UTC.
                        m_dtFrom = long.TryParse(frval.Value, out lFromTicks) ? new DateTime(lFromTicks, DateTimeKind.Utc) : DateTime.MinValue;
                        break;
                    case "To":
                        long lToTicks = 0;
                        m_dtTo = long.TryParse(frval.Value, out lToTicks) ? new DateTime(lToTicks, DateTimeKind.Utc) : DateTime.MinValue;
                        break;
                    case "EventRuleID":
                        int iEventRuleID = 0;
                        // Duplicates are dropped, so a repeated user ID does not cause the same
                        // day to be read and geocoded twice.
                        if (int.TryParse(frval.Value, out iEventRuleID) && !m_lstEventRuleIDs.Contains(iEventRuleID))
                            m_lstEventRuleIDs.Add(iEventRuleID);
                        break;
                    case "UserID":
                        int iUserID = 0;
                        if (int.TryParse(frval.Value, out iUserID) && !m_lstUserIDs.Contains(iUserID))
                            m_lstUserIDs.Add(iUserID);
                        break;
                }
            }
        }
        /// <summary>
        /// Validation runs before any data access, and each failure throws QueueFatalError. From is
        /// not checked against To; if To is not after From, the loop body never runs and progress
        /// goes straight to Completed.
        /// </summary>
        public override void Commit()
        {
            if (m_iApplicationID <= 0)
            {
                throw new QueueFatalError("Invalid value for ApplicationID. Value=" + m_iApplicationID);
            }

            if (m_iReportDataProviderID <= 0)
            {
                throw new QueueFatalError("Invalid value for ReportDataProviderID. Value=" + m_iReportDataProviderID);
            }

            if (m_dtFrom == DateTime.MinValue)
            {
                throw new QueueFatalError("Invalid value for From. Value=" + m_dtFrom);
            }

            if (m_dtTo == DateTime.MinValue)
            {
                throw new QueueFatalError("Invalid value for To. Value=" + m_dtTo);
            }

            // Get the data provider
            ReportDataProviderReader reader = new ReportDataProviderReader();
            // If no provider is found, all work is skipped, but base.Commit still runs at the end.
            ReportDataProvider rdp = reader.GetByID(m_iReportDataProviderID);
            if (rdp != null)
            {
                // Find all the columns that contains position geocode
                Column colStart = null;
                Column colStop = null;
                Column colEvent = null;
                Column colUser = null;

                // If several columns match a role, the last one wins. "Stop" and "Last" geocoder
                // columns both fill the stop role. The GeocoderColumn test comes first, so a
                // geocoder column is never taken as the event or user column.
                foreach (Column column in rdp.Columns)
                {
                    if (column is GeocoderColumn)
                    {
                        if (column.CustomField == "Start")
                            colStart = column;
                        else if (column.CustomField == "Stop" ||
                                 column.CustomField == "Last")
                            colStop = column;
                    }
                    else if (column.DataField.Name == "EventRuleID")
                        colEvent = column;
                    else if (column.DataField.Name == "UserID")
                        colUser = column;
                }

                // Check columns
                if ((colStart != null || colStop != null) &&
                    (colEvent != null || m_lstEventRuleIDs.Count == 0) &&
                    (colUser != null || m_lstUserIDs.Count == 0))
                {
                    // Get the geocoder
                    Geocoder geocoder = GeocoderFactory.Factory.GetGeocoderByApplicationId(m_iApplicationID);
                    // Work happens only when at least one geocode column exists and each requested
                    // filter has a column to filter on. Otherwise, or when the application has no
                    // geocoder, Commit falls through to base.Commit without error.
                    if (geocoder != null)
                    {
                        // Prepare the reader
                        KeyValuePair<string, List<int>> evtKey =
                            new KeyValuePair<string, List<int>>(
                            colEvent != null ? colEvent.ReportDataStoreSlot.ColumnName : null,
                            m_lstEventRuleIDs);

                        // The key name is null when the provider has no user column. The column
                        // check above only allows that when no user IDs were given.
                        string strUserKey = colUser != null ? colUser.ReportDataStoreSlot.ColumnName : null;


                        // Prepare the writer
                        Dictionary<long, Dictionary<DbColumn, string>> dicData = new Dictionary<long, Dictionary<DbColumn, string>>();

                        // Do it day by day
                        ReportDataStoreReader readerRdp = new ReportDataStoreReader();
                        DateTime dtStart = m_dtFrom;
                        // Windows are whole days starting at From; the last window ends at To.
                        DateTime dtStop = m_dtFrom.AddDays(1.0);

                        // Progress 
                        int iProgressCurrentValue = 0;
                        // The progress total counts partial days; an empty user list counts as one
                        // pass over all users.
                        int iProgressMaxValue = (int)Math.Ceiling((m_dtTo - m_dtFrom).TotalDays) * Math.Max(m_lstUserIDs.Count, 1);
                        // Example: with To two and a half days after From and two user IDs,
                        // Ceiling(2.5) gives 3 windows, times 2 users, for 6 steps. The loop
                        // starts windows at From, From+1 and From+2 days, each before To, and
                        // handles 2 users in each, which also makes 6.
                        UpdateProgress(iProgressCurrentValue, iProgressMaxValue, "Init");
                        DoFlushProgress();

                        // The final window is cut short at To by the ternary in the GetRecords
                        // call, so records past To are not read.
                        while (dtStart < m_dtTo)
                        {
                            // With no user IDs, a single placeholder user 0 runs one pass per
                            // window.
                            foreach (int UserID in m_lstUserIDs.Count > 0 ? m_lstUserIDs : new List<int> { 0 })
                            {
                                UpdateProgress(++iProgressCurrentValue, iProgressMaxValue, string.Format("UserID={0}, Date={1}", UserID, dtStart));
                                DoFlushProgress();

                                // When no user IDs were given, the key name is null even if a user
                                // column exists, so the placeholder 0 is paired with no column
                                // name.
                                KeyValuePair<string, int> usrKey =
                                    new KeyValuePair<string, int>(
                                    m_lstUserIDs.Count > 0 ? strUserKey : null,
                                    UserID);

                                // Read and prepare the update data
                                foreach (ReportDataStoreBag bag in readerRdp.GetRecords(m_iApplicationID, m_iReportDataProviderID, dtStart, dtStop < m_dtTo ? dtStop : m_dtTo, evtKey, usrKey))
                                {
                                    // Get the bag column
                                    Column bagCol = bag.Column == "Start" ? colStart : colStop;
                                    // Any bag column other than "Start" maps to the stop column.
                                    // If the provider has only a start column, those bags are
                                    // skipped here.
                                    if (bagCol != null)
                                    {
                                        // A failure on one record is logged and that record is
                                        // skipped. The rest of the batch is still geocoded and
                                        // written.
                                        try
                                        {
                                            // Do geocode
                                            ReverseGeocodeResult results = geocoder.ReverseGeocode(
                                                new List<Position>(new Position[] { new Position(bag.Longitude, bag.Latitude, bag.Altitude) }),
                                                bagCol.DataField.Name);

                                            // If no location comes back, the empty string is still
                                            // stored, so the slot is overwritten with an empty
                                            // value.
                                            string colvalue = "";
                                            // get the location that we are interested in
                                            if ((results.Locations != null) && (results.Locations.Count > 0))
                                            {
                                                // Only the first returned location is used.
                                                Location l = results.Locations[0];
                                                if (l != null)
                                                {
                                                    colvalue = m_GetLocationResult(bagCol.DataField.Name, l);
                                                }
                                            }

                                            // Prepare data
                                            if (!dicData.ContainsKey(bag.ReportDataStoreID))
                                                dicData.Add(bag.ReportDataStoreID, new Dictionary<DbColumn, string>());

                                            // Within one batch, the first value for a record and
                                            // slot is kept, and later bags for the same pair are
                                            // ignored.
                                            if (!dicData[bag.ReportDataStoreID].ContainsKey(bagCol.ReportDataStoreSlot))
                                                dicData[bag.ReportDataStoreID].Add(bagCol.ReportDataStoreSlot, colvalue);
                                        }
                                        catch (Exception ex)
                                        {
                                            m_nlog.ErrorException(ex.Message, ex);
                                        }
                                    }
                                }

                                // Update to the data store
                                if (dicData.Count > 0)
                                {
                                    try
                                    {
                                        ReportDataStoreWriter writer = new ReportDataStoreWriter();
                                        writer.UpdateRecords(dicData);
                                        // The logged end is the unclipped dtStop, which can be
                                        // later than To on the final window.
                                        m_nlog.Info("Re-geocoded {0} rows for user {1} on {2} - {3}.", dicData.Count, UserID, dtStart, dtStop);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed write is only logged. The batch is still
                                        // cleared below, so those rows are not retried.
                                        m_nlog.ErrorException(ex.Message, ex);
                                    }

                                    // Clearing here keeps each write limited to one user and one
                                    // window.
                                    dicData.Clear();
                                }
                            }

                            // Goto next day
                            dtStart = dtStart.AddDays(1.0);
                            // Both bounds move together, so every window stays exactly one day
                            // long.
                            dtStop = dtStop.AddDays(1.0);
                        }

                        // The bar is forced to its maximum so it ends at Completed even when the
                        // loop ran fewer steps than computed.
                        UpdateProgress(iProgressMaxValue, iProgressMaxValue, "Completed", "Completed");
                        DoFlushProgress();
                    }
                }
            }
            // Reached on every path that does not throw, including when the provider, columns or
            // geocoder were missing.
            base.Commit();
        }

        /// <summary>
        /// Maps a geocode column's field name to the matching Location property. Both "Address" and
        /// any unknown name fall back to FormattedResult, and the result can be null if that
        /// property is null.
        /// </summary>
        private string m_GetLocationResult(string strColumnName, Location l)
        {
            string result = null;
            switch (strColumnName)
            {
                case "AdministrativeAreaName":
                    result = l.AdministrativeAreaName;
                    break;
                case "CityName":
                    result = l.CityName;
                    break;
                case "CountryName":
                    result = l.CountryName;
                    break;
                case "PointOfInterest":
                    result = l.PointOfInterest;
                    break;
                case "PostalCodeNumber":
                    result = l.PostalCodeNumber;
                    break;
                case "StreetName":
                    result = l.StreetName;
                    break;
                case "SubAdministrativeAreaName":
                    result = l.SubAdministrativeAreaName;
                    break;
                case "Address":
                default:
                    result = l.FormattedResult;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Begin and Rollback are empty, so Commit's partial writes stay in the store if a later
        /// batch fails.
        /// </summary>
        public override void Begin()
        {
        }
        public override void Rollback()
        {
        }
    }
}
