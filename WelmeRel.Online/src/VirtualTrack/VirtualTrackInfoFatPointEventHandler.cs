/*
 * Delegate returning FatPoints for a parent user ID between start and end times.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.VirtualTrack
{
    public delegate IEnumerable<WelmeRel.Tracks.FatPoint> VirtualTrackInfoFatPointEventHandler(int iParentUserID, DateTime dtStartTime, DateTime dtEndTime);
}
