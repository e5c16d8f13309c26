/*
 * Delegate returning TrackPoints for a parent user ID between start and end times.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.VirtualTrack
{
    public delegate IEnumerable<Privitix.Geo.TrackPoint> VirtualTrackInfoTrackDataEventHandler(int iParentUserID, DateTime dtStartTime, DateTime dtEndTime);
}
