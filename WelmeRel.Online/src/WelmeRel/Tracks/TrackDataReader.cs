/*
 * Reads track points for a track info or for an owner. It reads gate messages through a new
 * GateMessageReader and takes each message's TrackPoint. Every track-info query builds its list
 * immediately.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Geo;
using WelmeRel.Online.Message;

namespace WelmeRel.Tracks
{
    [Obsolete("2017-01-18: Anna. Use GateMessageReader instead and select the TrackPoints")]
    public class TrackDataReader : BOReaderBase, ITrackDataReader
    {
        public virtual IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, bool bValid)
        {
            return new GateMessageReader().GetGateMessageByTrackInfo(iTrackInfoID, DateTime.MinValue, DateTime.MaxValue, bValid)
                .Select(gm => gm.TrackPoint).ToList();
        }

        public virtual IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime utcStart, DateTime utcStop, bool bValid)
        {
            return new GateMessageReader().GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid)
                .Select(gm => gm.TrackPoint).ToList();
        }

        /// <summary>
        /// The points from lStartIndex (0 based) up to, not including, lStopIndex, as the MySQL
        /// track data reader counts them.
        /// </summary>
        public virtual IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime utcStart, DateTime utcStop, long lStartIndex, long lStopIndex, bool bValid)
        {
            // A negative start index counts as 0. For start 5 and stop 10, the first five messages
            // are skipped and five are taken. For start -3 and stop 4, none are skipped and four
            // are taken.
            int iSkip = (int)Math.Max(0, lStartIndex);
            return new GateMessageReader().GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid)
                .Skip(iSkip).Take((int)(lStopIndex - iSkip)).Select(gm => gm.TrackPoint).ToList();
        }

        public virtual IEnumerable<TrackPoint> GetTrackDataByOwner(int iOwnerID, bool bValid)
        {
            var tinfos = new TrackInfoReader().GetTrackInfoByUser(iOwnerID).ToList();
            // The owner's tracks are ordered by the earliest time in their bounding boxes. Their
            // points are concatenated in that order, and each track is read over its full time
            // range.
            tinfos.Sort((left, right) => left.BoundingBox.MinTime.CompareTo(right.BoundingBox.MinTime));
            return tinfos.SelectMany(ti => GetTrackDataByTrackInfoId(ti.ID, bValid));
        }
    }
}
