using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Geo;
using WelmeRel.Online.Message;

namespace WelmeRel.Tracks
{
    [Obsolete("2017-01-18: Anna. Use GateMessageReader instead and select the TrackPoints")]
    public class TrackDataReader : BOReaderBase
    {
        /// <summary>
        /// Returns only the track points of the matching messages. A message without a point yields
        /// a null entry.
        /// </summary>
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

        public virtual IEnumerable<TrackPoint> GetTrackDataByOwner(int iOwnerID, bool bValid)
        {
            // Tracks are ordered by start time so the concatenated points run chronologically
            // across tracks.
            var tinfos = new TrackInfoReader().GetTrackInfoByUser(iOwnerID).ToList();
            tinfos.Sort((left, right) => left.BoundingBox.MinTime.CompareTo(right.BoundingBox.MinTime));
            // This is deferred: each track's points are read only when the result is enumerated.
            return tinfos.SelectMany(ti => GetTrackDataByTrackInfoId(ti.ID, bValid));
        }
    }
}
