/*
 * Serializable value type describing one trip: its start and end track points, distance, top
 * speed, the idle gap before it and its gate messages. Equality and hashing use the points,
 * distance and speed, so two trips differing only in idle time or messages compare equal.
 */
using System;
using Privitix.Geo;
using WelmeRel.Online.Message;
using Privitix.Serialization;

namespace WelmeRel.Tracks
{
    [Serialize("trip")]
    public struct Trip
    {
        double m_dblTotDistance;
        double m_dblMaxSpeed;
        TrackPoint m_tpStart;
        TrackPoint m_tpEnd;
        TimeSpan m_tsIdlePrev;
        GateMessage[] m_messages;

        /// <summary>
        /// The constructor takes max speed before distance, the reverse of the field order, so
        /// positional callers must keep that order.
        /// </summary>
        public Trip(double dblMaxSpeed, double dblDistance, TrackPoint tpStart, TrackPoint tpEnd, TimeSpan tsIdlePrev, GateMessage[] messages)
        {
            m_dblMaxSpeed = dblMaxSpeed;
            m_dblTotDistance = dblDistance;
            m_tpStart = tpStart;
            m_tpEnd = tpEnd;
            m_tsIdlePrev = tsIdlePrev;
            m_messages = messages;
        }

        [Serialize]
        public TrackPoint StartTrackPoint { get { return m_tpStart; } }

        [Serialize]
        public TrackPoint EndTrackPoint { get { return m_tpEnd; } }

        [Serialize] 
        public double Distance { get { return m_dblTotDistance; } }

        [Serialize]
        public double MaxSpeed { get { return m_dblMaxSpeed; } }

        /// <summary>
        /// Not serialized; the idle gap goes out only as seconds through IdleSecondsToPrevTrip.
        /// </summary>
        public TimeSpan IdlePreviousTrip { get { return m_tsIdlePrev; } }

        [Serialize]
        public double IdleSecondsToPrevTrip { get { return m_tsIdlePrev.TotalSeconds; } }

        [Serialize]
        public GateMessage[] Messages { get { return m_messages; } }

        public override string ToString()
        {
            // A null start point formats as empty through string.Format's null handling, and a
            // null end point as string.Empty, so the output is never null.
            return string.Format("{0}, {1}", m_tpStart != null ? (object)m_tpStart.UTC : null, m_tpEnd != null ? (object)m_tpEnd.UTC : string.Empty);
        }

        public override bool Equals(object obj)
        {
            // Equality compares the start point, end point, distance and max speed.
            if (obj == null || !(obj is Trip)) return false;
            Trip other = (Trip)obj;
            // object.Equals handles a null point on either side before delegating to
            // TrackPoint.Equals, and Double.Equals treats NaN as equal to NaN, unlike ==.
            return object.Equals(m_tpStart, other.m_tpStart) && object.Equals(m_tpEnd, other.m_tpEnd) && m_dblTotDistance.Equals(other.m_dblTotDistance) && m_dblMaxSpeed.Equals(other.m_dblMaxSpeed);
        }

        public override int GetHashCode()
        {
            // XOR of the same four values that Equals compares keeps equal trips hashing alike; a
            // null point contributes 0, and swapping start and end gives the same hash.
            return(StartTrackPoint != null ? StartTrackPoint.GetHashCode() : 0) ^ (EndTrackPoint != null ? EndTrackPoint.GetHashCode() : 0) ^ Distance.GetHashCode() ^ MaxSpeed.GetHashCode();
        }
    }
}
