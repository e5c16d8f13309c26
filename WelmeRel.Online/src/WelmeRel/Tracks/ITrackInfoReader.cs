/*
 * Reads TrackInfoBag records either by track info IDs or by user IDs within a UTC from/to range.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Tracks
{
    public interface ITrackInfoReader
    {
        IEnumerable<TrackInfoBag> GetTrackInfoById(IEnumerable<int> iArrTrackInfoIds);
        IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> iArrUserId, DateTime utcFrom, DateTime utcTo);
    }
}
