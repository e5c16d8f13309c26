/*
 * Runs the shared server side of track export: each public method resolves the session for an
 * application, builds a track reader for that user, checks export rights against the requested
 * tracks, then loads a KML or CSV exporter and writes its output into the caller's stream. The
 * message reader is created only after authorization succeeds, so a refused request never reaches
 * the exporter. Each method flushes the stream after every exported chunk, logs the elapsed time
 * and returns a file name built from the requested range. Subclasses supply only the session
 * identifier.
 */
using System;
using System.IO;
using System.Globalization;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;
using WelmeRel.Tracks.Security;

using NLog;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Web.Services;

namespace WelmeRel.Online.Services.Exporter
{
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

    /// <summary>
    /// ExportFacade base class, this class does not implement any message exchange interface,
    /// it only implements business logic so that subclasses only have to deal with
    /// message exchange.
    /// </summary>
    public abstract class ExportFacade : ServiceFacadeBase
    {


        /// <summary>
        /// 
        /// Creates a file name to use on exported files.
        /// 
        /// </summary>
        private string m_createFileName(DateTime from, DateTime to, string extension)
        {
            // The "H" specifier gives the hour without a leading zero, so hour 9, minute 5, second
            // 7 becomes "90507" while hour 14 gives "140507", and names differ in length.
            string sFrom = from.ToString("yyyyMMdd_Hmmss", CultureInfo.InvariantCulture);
            string sTo = to.ToString("yyyyMMdd_Hmmss", CultureInfo.InvariantCulture);

            // Uses the from and to values exactly as passed, not their UTC forms, so the name
            // shows the caller's range even when the data was loaded in UTC or not cut at all.
            return sFrom + "-" + sTo + "." + extension;
        }



        /// <summary>
        /// Exports one or more tracks as KML into the given stream and returns a suggested file
        /// name; throws AuthorizationException before writing anything if the session lacks rights.
        /// </summary>
        public string ExportTrackToKml
            (int appId, int[] trackInfoId, DateTime from, DateTime to, bool cutTrack, string[] signalFields, Stream stream)
        {
            // Start time for the execution-time figure logged at the end; UtcNow keeps the
            // difference free of local clock shifts.
            DateTime dtStart = DateTime.UtcNow;

            m_nlog.Info("Exporting tracks AppId = {0}, trackInfoId = {1} from = {2} to = {3} cutTrack = {4}",
                appId, trackInfoId, from, to, cutTrack);

            // The session supplies the user identifier for both readers and is what the
            // authorization check evaluates.
            Session session = GetSession(appId);
            ITrackInfoReader trackReader = TrackReaderFactory.GetTrackInfoReader(session.UserID, appId);

            m_nlog.Debug("TrackReader = {0}", trackReader);

            // Authorize

            ExportAuthorize auth = new ExportAuthorize(
                trackReader.GetTrackInfoById(trackInfoId)
                );

            // The check covers the track info for every requested identifier together, so one
            // unauthorized track refuses the whole export.
            if (!auth.Authorize(session))
            {
                throw new AuthorizationException
                    ("You have insufficient rights to performe this operation",
                     AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            m_nlog.Debug("Authrized OK");

            IGateMessageReader msgReader = TrackReaderFactory.GetGateMessageReader(session.UserID, appId);

            m_nlog.Debug("IGateMessageReader = {0}", msgReader);

            TrackKmlExporter exporter = new TrackKmlExporter(trackReader, msgReader);

            // With cutTrack the load is limited to the range converted to UTC; a DateTime of
            // unspecified kind is treated as local by ToUniversalTime, so callers must pass local
            // or UTC times, not already-converted values of unspecified kind.
            if (cutTrack)
            {
                exporter.Load(trackInfoId, from.ToUniversalTime(), to.ToUniversalTime(), signalFields);
            }
            else
            {
                // Without cutTrack the whole tracks are loaded and from and to serve only for
                // logging and the file name.
                exporter.Load(trackInfoId, signalFields);
            }

            // Subscribed after Load and before Export so every chunk written by Export is flushed
            // to the stream as it completes.
            exporter.ChunkExported += delegate(object sender, ExporterEventArgs e)
            {
                stream.Flush();
            };

            exporter.Export(stream);

            // Elapsed time is the tick difference between two UtcNow readings, logged in
            // milliseconds.
            TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - dtStart.Ticks);

            m_nlog.Info("Export Done. ExecutionTime = {0}", ts.TotalMilliseconds);

            return m_createFileName(from, to, "kml");
        }


        /// <summary>
        /// Same flow as the KML export, but loads through the overload that takes speed and
        /// altitude bounds and KML label, marker and conditional drawing settings.
        /// </summary>
        public string ExportTrackToKmlFiltered
            (int appId, int[] trackInfoId, DateTime from, DateTime to, DateTime timeFilterFrom, DateTime timeFilterTo, 
             double speedFilterFrom, double speedFilterTo, double altFilterFrom, double altFilterTo,
             bool cutTrack, string[] signalFields, string kmlLabel, string kmlMarker, string kmlDrawIfField, bool kmlDrawIfValue, int kmlDrawIfCount, Stream stream)
        {
            DateTime dtStart = DateTime.UtcNow;

            m_nlog.Info("Exporting tracks AppId = {0}, trackInfoId = {1} from = {2} to = {3} cutTrack = {4}",
                appId, trackInfoId, from, to, cutTrack);

            Session session = GetSession(appId);
            ITrackInfoReader trackReader = TrackReaderFactory.GetTrackInfoReader(session.UserID, appId);

            // Authorize

            ExportAuthorize auth = new ExportAuthorize(
                trackReader.GetTrackInfoById(trackInfoId)
                );

            if (!auth.Authorize(session))
            {
                throw new AuthorizationException
                    ("You have insufficient rights to performe this operation",
                     AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            IGateMessageReader msgReader = TrackReaderFactory.GetGateMessageReader(session.UserID, appId);

            TrackKmlExporter exporter = new TrackKmlExporter(trackReader, msgReader);

            // The casts select the nullable-filter overload; every bound passed here has a value,
            // and the time range is always converted to UTC before loading.
            exporter.Load(trackInfoId, from.ToUniversalTime(), to.ToUniversalTime(),
                (double?)speedFilterFrom, (double?)speedFilterTo, (double?)altFilterFrom, (double?)altFilterTo,
                signalFields, kmlLabel, kmlMarker, kmlDrawIfField, kmlDrawIfValue, kmlDrawIfCount
                );

            exporter.ChunkExported += delegate(object sender, ExporterEventArgs e)
            {
                stream.Flush();
            };

            exporter.Export(stream);

            TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - dtStart.Ticks);

            m_nlog.Info("Export Done. ExecutionTime = {0}", ts.TotalMilliseconds);

            return m_createFileName(from, to, "kml");
        }



        public string ExportTrackToCsv
            (int appId, int[] trackInfoId, DateTime from, DateTime to, bool cutTrack, string[] signalFields, Stream stream)
        {
            DateTime dtStart = DateTime.UtcNow;

            // Logs the number of track identifiers rather than the array itself.
            m_nlog.Info("Exporting tracks AppId = {0}, trackInfoId.length = {1} from = {2} to = {3} cutTrack = {4}",
                appId, trackInfoId.Length, from, to, cutTrack);

            Session session = GetSession(appId);
            ITrackInfoReader trackReader = TrackReaderFactory.GetTrackInfoReader(session.UserID, appId);

            // Authorize

            ExportAuthorize auth = new ExportAuthorize(
                trackReader.GetTrackInfoById(trackInfoId)
                );

            if (!auth.Authorize(session))
            {
                throw new AuthorizationException
                    ("You have insufficient rights to performe this operation",
                     AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            IGateMessageReader msgReader = TrackReaderFactory.GetGateMessageReader(session.UserID, appId);

            TrackCsvExporter exporter = new TrackCsvExporter(trackReader, msgReader);

            if (cutTrack)
            {
                exporter.Load(trackInfoId, from.ToUniversalTime(), to.ToUniversalTime(), signalFields);
            }
            else
            {
                exporter.Load(trackInfoId, signalFields);
            }

            exporter.ChunkExported += delegate(object sender, ExporterEventArgs e)
            {
                stream.Flush();
            };

            exporter.Export(stream);

            TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - dtStart.Ticks);

            m_nlog.Info("Export Done. ExecutionTime = {0}", ts.TotalMilliseconds);

            return m_createFileName(from, to, "csv");
        }

        /// <summary>
        /// CSV export with speed and altitude bounds; bLocalize decides whether values are written
        /// using the session's locale.
        /// </summary>
        public string ExportTrackToCsvFiltered
            (
                    int appId, int[] trackInfoId, DateTime from, DateTime to, DateTime timeFilterFrom, DateTime timeFilterTo,
                    double speedFilterFrom, double speedFilterTo, double altFilterFrom, double altFilterTo,
                    bool cutTrack, string[] signalFields, bool bLocalize, Stream stream
            )
        {
            DateTime dtStart = DateTime.UtcNow;

            // Unlike the other methods, the logged range is the UTC form, while the returned file
            // name still uses the values as passed.
            m_nlog.Info(
                "Exporting tracks AppId = {0}, trackInfoId.length = {1} from = {2} to = {3} cutTrack = {4}",
                    appId, trackInfoId.Length, from.ToUniversalTime(), to.ToUniversalTime(), cutTrack);

            Session session = GetSession(appId);
            ITrackInfoReader trackReader = TrackReaderFactory.GetTrackInfoReader(session.UserID, appId);

            // Authorize

            ExportAuthorize auth = new ExportAuthorize(
                trackReader.GetTrackInfoById(trackInfoId)
                );

            if (!auth.Authorize(session))
            {
                throw new AuthorizationException
                    ("You have insufficient rights to performe this operation",
                     AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            IGateMessageReader msgReader = TrackReaderFactory.GetGateMessageReader(session.UserID, appId);

            trackReader.GetTrackInfoById(trackInfoId);
            // A null locale is passed when localization is not requested, leaving formatting to
            // the exporter's default.
            TrackCsvExporter exporter = new TrackCsvExporter(trackReader, msgReader, bLocalize ? session.Locale : null);

            // The range is always cut to the UTC bounds here, and the four filter bounds are
            // passed as nullable values that always hold numbers.
            exporter.Load(
                trackInfoId, from.ToUniversalTime(), to.ToUniversalTime(),
                (double?)speedFilterFrom, (double?)speedFilterTo, (double?)altFilterFrom, (double?)altFilterTo, signalFields
                );

            exporter.ChunkExported += delegate(object sender, ExporterEventArgs e)
            {
                stream.Flush();
            };

            exporter.Export(stream);

            TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - dtStart.Ticks);

            m_nlog.Info("Export Done. ExecutionTime = {0}", ts.TotalMilliseconds);

            // The extension fixes the format for the caller; for the range values of 8:00:00 to
            // 17:30:00 the time parts read "80000" and "173000".
            return m_createFileName(from, to, "csv");
        }




        // Members

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

    }
}
