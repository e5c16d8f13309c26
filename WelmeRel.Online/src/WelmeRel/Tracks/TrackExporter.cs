/*
 * Provides the shared state and message pipeline for track exporters, together with the event data
 * used to report export progress. Load stores the time range, the speed and altitude ranges, the
 * requested fields and the track infos to export. Load must run before Export, because the track
 * infos stay null until then. For each track, GetMessageData reads the messages in the time range,
 * normalizes their records, drops points before the start, and runs the owner's field scripts if
 * there are any. It then returns only the points that pass Filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeRel.Online.Message;
using System.Globalization;
using WelmeRel.Tracks.v6.DAO;
using Privitix.Functional.Linq;
using Privitix.Geo;
using Privitix.Message;

namespace WelmeRel.Tracks
{
    /// <summary>
    /// Event data for ChunkExported that holds a byte count; the count can be changed after
    /// construction.
    /// </summary>
    public class ExporterEventArgs : EventArgs
    {
        private long m_lBytesExported;
        public ExporterEventArgs(long lBytesExported)
        {
            m_lBytesExported = lBytesExported;
        }

        public long BytesExported
        {
            get { return m_lBytesExported; }
            set { m_lBytesExported = value; }
        }
    }

    public abstract class TrackExporter 
    {
        private IGateMessageReader m_rMessageDataReader = null;
        private ITrackInfoReader m_rTrackInfoReader = null;
        /// <summary>
        /// Null until Load assigns the reader's result. Subclasses enumerate it later through
        /// GetTrackInfos.
        /// </summary>
        private IEnumerable<TrackInfoBag> m_iEnumTrackInfo = null;
        private System.DateTime m_utcFrom = DateTime.MinValue;
        private System.DateTime m_utcTo = DateTime.MaxValue;
        private string[] m_fields = null;
        private CultureInfo m_format;
        /// <summary>
        /// Speed and altitude bounds. A range filters only when both of its ends are set.
        /// </summary>
        private double? m_dSpeedFilterFrom = null;
        private double? m_dSpeedFilterTo = null;
        private double? m_dAltFilterFrom = null;
        private double? m_dAltFilterTo = null;

        public TrackExporter(ITrackInfoReader trackInfoReader, IGateMessageReader messageReader)
        {
            // An empty culture name gives a new, changeable invariant culture instance. With it,
            // the N format prints 1234.5 as 1234.500000.
            m_format = new CultureInfo(string.Empty);
            m_format.NumberFormat.NumberDecimalDigits = 6;
            m_format.NumberFormat.NumberDecimalSeparator = ".";
            m_format.NumberFormat.NumberGroupSeparator = string.Empty;

            m_rMessageDataReader = messageReader;
            m_rTrackInfoReader = trackInfoReader;
        }

        protected IEnumerable<TrackInfoBag> GetTrackInfos()
        {
            return m_iEnumTrackInfo;
        }

        protected virtual IEnumerable<GateMessage> GetMessageData(int iTrackInfoID, int iOwnerID)
        {
            var messages = m_rMessageDataReader.GetGateMessageByTrackInfo(iTrackInfoID, m_utcFrom, m_utcTo, false);
            // Field scripts belong to the owner, so each track is transformed with its own owner's
            // scripts.
            var scripts = FieldScriptEvaluator.GetFieldScriptsByUser(iOwnerID);

            //Normalize messages
            var normalized = new List<GateMessage>(GateMessageReader.EmulateMessageRecords(messages, new Dictionary<int, GateMessageRecord>()));
            // Messages without a track point are left for the filter. Messages before the start time
            // are removed again after normalization.
            normalized.RemoveAll(gm => gm.TrackPoint != null && gm.TrackPoint.UTC < m_utcFrom);

            if (scripts != null && scripts.Count > 0)
            {
                var evaluator = new FieldScriptEvaluator();
                evaluator.UseSharedEngine(false);
                // Scripts run on a non-shared engine, and their output replaces the normalized
                // list before filtering.
                normalized = new List<GateMessage>(evaluator.Run(normalized, scripts));
            }

            // Filter is an iterator, so filtering happens only as the caller enumerates the
            // result.
            return Filter(normalized);
        }

        /// <summary>
        /// Null speed and altitude bounds turn those filters off, and this overload also covers the
        /// whole time range.
        /// </summary>
        public virtual void Load(int[] arrTrackInfoID, string[] fields)
        {
            Load(arrTrackInfoID, DateTime.MinValue, DateTime.MaxValue, null, null, null, null, fields);
        }

        public virtual void Load(int[] arrTrackInfoId, System.DateTime utcFrom, System.DateTime utcTo, string[] fields)
        {
            Load(arrTrackInfoId, utcFrom, utcTo, null, null, null, null, fields);
        }

        public virtual void Load(int[] arrTrackInfoId, System.DateTime utcFrom, System.DateTime utcTo, double? speedFilterFrom, double? speedFilterTo, double? altFilterFrom, double? altFilterTo, string[] fields)
        {
            m_utcFrom = utcFrom;
            m_utcTo = utcTo;
            m_dAltFilterFrom = altFilterFrom;
            m_dAltFilterTo = altFilterTo;
            m_dSpeedFilterFrom = speedFilterFrom;
            m_dSpeedFilterTo = speedFilterTo;
            m_fields = fields;

            // Only the reader's result is stored here. Messages are read track by track during
            // Export.
            m_iEnumTrackInfo = m_rTrackInfoReader.GetTrackInfoById(arrTrackInfoId);
        }

        public abstract void Export(Stream stream);
        public event ExporterEventHandler ChunkExported;
        /// <summary>
        /// Subclasses raise this once per exported chunk; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnChunkExported(ExporterEventArgs e)
        {
            if (ChunkExported != null)
            {
                ChunkExported(this, e);
            }
        }

        protected virtual IFormatProvider TrackDataFormat
        {
            get { return m_format; }
        }

        protected string[] Fields
        {
            get
            {
                return m_fields;
            }
        }

        /// <summary>
        /// Yields, in order, only messages that have a track point whose altitude and ground speed
        /// lie inside the set ranges, ends included. For an altitude range of 100 to 200, points at
        /// 100 and 200 pass and a point at 201 is dropped. Messages without a point are never
        /// yielded.
        /// </summary>
        protected IEnumerable<GateMessage> Filter(IEnumerable<GateMessage> messages)
        {
            foreach(var gateMessage in messages)
            {
                if (gateMessage.TrackPoint != null)
                {
                    var tp = gateMessage.TrackPoint;
                    bool isValid = true;
                    if (isValid && m_dAltFilterFrom != null && m_dAltFilterTo != null) 
                        if (m_dAltFilterFrom > tp.Position.Altitude || m_dAltFilterTo < tp.Position.Altitude)
                            isValid = false;

                    if (isValid && m_dSpeedFilterFrom != null && m_dSpeedFilterTo != null) 
                        if (m_dSpeedFilterFrom > tp.Velocity.GroundSpeed || m_dSpeedFilterTo < tp.Velocity.GroundSpeed)
                            isValid = false;

                    if (isValid)
                    {
                        yield return gateMessage;
                        continue;
                    }
                }
            }
        }
    }
}
