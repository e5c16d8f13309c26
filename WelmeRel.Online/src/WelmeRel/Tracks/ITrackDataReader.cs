/*
 * Reading contract for track points: a whole track, a time window, an indexed page within a time
 * window, or every point of one owner, each optionally limited to valid points.
 */
using System;
using System.Collections.Generic;

using Privitix.Geo;

namespace WelmeRel.Tracks
{
	public interface ITrackDataReader
	{
		IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, bool bValid);
		IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime utcStart, DateTime utcStop, bool bValid);
		IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime utcStart, DateTime utcStop, long lStartIndex, long lStopIndex, bool bValid);

		IEnumerable<TrackPoint> GetTrackDataByOwner(int iOwnerID, bool bValid);
	}
}
