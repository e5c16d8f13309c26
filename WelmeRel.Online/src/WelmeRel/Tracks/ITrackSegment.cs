/*
 * Internal view of a segment with an integer interval and start and end times.
 */
using System;

namespace WelmeRel.Tracks
{
    internal interface ITrackSegment
    {
        int Interval { get; }
        DateTime Start { get; }
        DateTime End { get; }
    }
}
