/*
 * Keeps a fixed-size ring of the most recent valid track points, with statistics for each segment,
 * so callers can judge recent movement: turning, straightness, spread, top speed and mean
 * position. Add appends a point and fills the previous point's to-next values from the pair.
 * GetFirst and GetLast remove a point from either end and zero most of the removed slot's
 * statistics. The query methods read the newest points by counting back from m_iBufEnd.
 * m_iBufStart and m_iBufEnd are running counters, not slot indices: each slot is a counter modulo
 * BufferSize, and all parallel arrays share that slot.
 */
using System;
using Privitix.Geo;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.DAO;
using Privitix.DAO;
using WelmeRel.Online.VirtualTrack;
using Jayrock.Json.Conversion;

namespace WelmeRel.Online.PostProcessing
{
    internal class TrackPointBuffer
    {
        /// <summary>
        /// Parallel arrays indexed by slot. The to-next values at slot k describe the segment from
        /// the point in slot k to the point added after it, so the newest point has none yet.
        /// </summary>
        ModifiedTrackPoint[] m_arrModTPs = null;
        TrackPoint[] m_arrTpInvalidPeer = null;
        double[] m_arrHeadingToNext = null;
        double[] m_arrHeadingDiff = null;
        double[] m_arrDistanceToNext = null;
        double[] m_arrTimeToNext = null;
        double[] m_arrSpeedToNext = null;
        double[] m_arrAccelerationToNext = null;
        /// <summary>
        /// Running counters: m_iBufEnd counts Adds minus GetLast calls, and m_iBufStart counts
        /// GetFirst calls. Count is their difference, and the slot of a counter value n is n %
        /// BufferSize.
        /// </summary>
        int m_iBufEnd = 0;
        int m_iBufStart = 0;
        /// <summary>
        /// When true, Add buffers points even if they are not Valid.
        /// </summary>
        protected bool m_bForceValid = false;



        /// <summary>
        /// The size fixes capacity for the lifetime of the buffer; Add throws once Count reaches
        /// it.
        /// </summary>
        public TrackPointBuffer(int iSize)
        {
            m_arrModTPs = new ModifiedTrackPoint[iSize];
            m_arrTpInvalidPeer = new TrackPoint[iSize];
            m_arrHeadingToNext = new double[iSize];
            m_arrHeadingDiff = new double[iSize];
            m_arrDistanceToNext = new double[iSize];
            m_arrTimeToNext = new double[iSize];
            m_arrSpeedToNext = new double[iSize];
            m_arrAccelerationToNext = new double[iSize];
        }



        public void Add(ModifiedTrackPoint tpNew)
        {
            if (tpNew == null)
                return;

            // Buffer is full!
            if (Count == BufferSize)
                throw new InvalidOperationException("Buffer is full");

            // An invalid point is not buffered. Only the first invalid point seen while the oldest
            // buffered point has no peer is remembered, in that oldest point's peer slot; later
            // invalid points are dropped.
            if (!tpNew.Valid && !m_bForceValid)
            {
                // Store invalid points in a buffer that the first valid point has access to
                if (Count > 0 && PeekInvalidPeer(0) == null)
                {
                    int iCurrInt = m_iBufStart % BufferSize;
                    m_arrTpInvalidPeer[iCurrInt] = tpNew;
                }

                // Do not add the point, just return
                return;
            }

            int iCurrNew = m_iBufEnd++ % BufferSize;
            m_arrModTPs[iCurrNew] = tpNew;
            // Clearing the peer slot stops a peer left by the slot's previous occupant from being
            // reported for the new point.
            m_arrTpInvalidPeer[iCurrNew] = null;
            // tp is the point that was newest before this Add; its slot receives the statistics
            // for the segment to tpNew.
            TrackPoint tp = Count > 1 ? Peek(Count - 2) : null;
            if (tp != null)
            {
                // m_iBufEnd is incremented above so the current - 1 has index of "m_iBufEnd - 2"
                int iLastInt = (m_iBufEnd - 2) % BufferSize;
                int iLast2Int = (m_iBufEnd - 3) % BufferSize;

                // Add stats
                if (tp.Position != null && tpNew.Position != null)
                {
                    // With only two points there is no earlier heading, so the previous heading
                    // counts as 0 and the difference is measured against a heading of 0.
                    double dblLastHeading = 0;
                    double dblCurrHeading = tp.Position.Bearing(tpNew.Position);
                    m_arrHeadingToNext[iLastInt] = dblCurrHeading;

                    // Find heading values
                    m_arrDistanceToNext[iLastInt] = tp.Position.Distance(tpNew.Position);
                    TimeSpan tsTime = tpNew.UTC - tp.UTC;
                    // Speed uses the absolute time gap, so out-of-order timestamps still give a
                    // positive speed; m_arrTimeToNext below keeps the signed gap.
                    double dblTime = Math.Abs(tsTime.TotalSeconds);
                    m_arrSpeedToNext[iLastInt] = m_arrDistanceToNext[iLastInt] / dblTime;

                    if (Count > 2)
                        dblLastHeading = m_arrHeadingToNext[iLast2Int];

                    double dblHeadingChangeDeg = Math.Abs(dblCurrHeading - dblLastHeading);
                    m_arrHeadingDiff[iLastInt] = Velocity.HeadingDiff(0, dblHeadingChangeDeg);
                }

                // Stored even when a position is missing; in that case distance, speed and
                // headings for this slot keep their earlier values.
                m_arrTimeToNext[iLastInt] = (tpNew.UTC - tp.UTC).TotalSeconds;
            }
        }



        /// <summary>
        /// Removes and returns the oldest point, or null when empty. It zeroes the slot's heading,
        /// distance, speed and acceleration values but leaves the time-to-next and peer slots
        /// untouched.
        /// </summary>
        public TrackPoint GetFirst()
        {
            TrackPoint tpFirst = null;
            if (m_iBufEnd > m_iBufStart)
            {
                int iOut = m_iBufStart++ % BufferSize;
                tpFirst = m_arrModTPs[iOut];
                m_arrHeadingDiff[iOut] = 0;
                m_arrDistanceToNext[iOut] = 0;
                m_arrHeadingToNext[iOut] = 0;
                m_arrSpeedToNext[iOut] = 0;
                m_arrAccelerationToNext[iOut] = 0;
                m_arrModTPs[iOut] = null;
            }

            return tpFirst;
        }



        /// <summary>
        /// Removes and returns the newest point, or null when empty. The point before it keeps
        /// to-next values that referred to the removed point until the next Add overwrites them.
        /// </summary>
        public TrackPoint GetLast()
        {
            TrackPoint tpLast = null;

            if (m_iBufEnd > m_iBufStart)
            {
                int iOut = (--m_iBufEnd) % BufferSize;
                tpLast = m_arrModTPs[iOut];
                m_arrHeadingDiff[iOut] = 0;
                m_arrDistanceToNext[iOut] = 0;
                m_arrHeadingToNext[iOut] = 0;
                m_arrSpeedToNext[iOut] = 0;
                m_arrAccelerationToNext[iOut] = 0;
                m_arrModTPs[iOut] = null;
            }

            return tpLast;
        }



        /// <summary>
        /// Drains the buffer by repeated GetFirst. This ends because Add never stores null, so
        /// GetFirst returns null only when the buffer is empty.
        /// </summary>
        public void Reset()
        {
            while (GetFirst() != null) ;
        }



        /// <summary>
        /// Gets a value at the given index. The first item in the list has index 0
        /// </summary>
        public TrackPoint Peek(int iIndex)
        {
            if (iIndex < 0 || iIndex >= Count)
                throw new IndexOutOfRangeException("Index out of bounds.");

            return m_arrModTPs[(m_iBufStart + iIndex) % BufferSize];
        }



        /// <summary>
        /// Gets a value at the given index. The first item in the list has index 0
        /// </summary>
        public TrackPoint PeekInvalidPeer(int iIndex)
        {
            if (iIndex < 0 || iIndex >= Count)
                throw new IndexOutOfRangeException("Index out of bounds.");

            return m_arrTpInvalidPeer[(m_iBufStart + iIndex) % BufferSize];
        }



        /// <summary>
        /// Counts from the newest end: PeekEnd(0) is the newest point and PeekEnd(Count - 1) the
        /// oldest; out-of-range values throw through Peek.
        /// </summary>
        public TrackPoint PeekEnd(int iIndex)
        {
            return Peek(Count - 1 - iIndex);
        }



        /// <summary>
        /// Averages the turn over the iCount - 1 segments ending at the newest point, reading slots
        /// m_iBufEnd - iCount through m_iBufEnd - 2. A segment that starts at a Freak point, or is
        /// no longer than dblGpsAccuracy, counts as a full 180 degree turn. Example: iCount 3 with
        /// segment diffs 10 and 20, both longer than the accuracy, gives (10 + 20) / 2 = 15.
        /// Indices are not range-checked.
        /// </summary>
        public double HeadingChange(int iCount, double dblGpsAccuracy)
        {
            double dblCumulative = 0d;

            for (int i = iCount; i > 1; i--)
            {
                int iTp = (m_iBufEnd - i) % BufferSize;
                ModifiedTrackPoint tp = m_arrModTPs[iTp];
                if (tp != null && tp.Status == TPModificationStatus.Freak)
                {
                    dblCumulative += 180d;
                    continue;
                }

                if (m_arrDistanceToNext[iTp] > dblGpsAccuracy)
                {
                    dblCumulative += m_arrHeadingDiff[iTp];
                    continue;
                }
                
                dblCumulative += 180;                    
            }

            // Average value
            return dblCumulative / (iCount - 1);
        }



        /// <summary>
        /// Divides the straight distance between the oldest and newest of the last iCount points by
        /// the summed segment lengths; 1 means a straight path and smaller values mean winding.
        /// Example: segments of 60 and 40 with ends 80 apart give 80 / 100 = 0.8. It returns 1 when
        /// the path sums to zero.
        /// </summary>
        public double DistanceRatio(int iCount)
        {
            double dblCumulative = 0;
            double dblStraight = 0;

            for (int i = iCount; i > 0; i--)
            {
                int iTp = (m_iBufEnd - i) % BufferSize;
                ModifiedTrackPoint tp = m_arrModTPs[iTp];
                dblCumulative += m_arrDistanceToNext[iTp];
            }

            TrackPoint tpFirst = Peek(Count - iCount);
            TrackPoint tpLast = Peek(Count - 1);

            dblStraight = tpFirst.Position.Distance(tpLast.Position);
            return dblCumulative != 0 ? dblStraight / dblCumulative : 1;
        }



        /// <summary>
        /// Returns the largest pairwise distance among the last iCount points by comparing every
        /// pair, so cost grows with the square of iCount; Peek throws if iCount exceeds Count.
        /// </summary>
        public double GreatestDistance(int iCount)
        {
            double dblGreatestDistance = 0d;
            for (int i = 0; i < iCount; i++)
            {
                Position posI = Peek(Count - 1 - i).Position;
                for (int j = i + 1; j < iCount; j++)
                {
                    Position posJ = Peek(Count - 1 - j).Position;
                    double dblDist = posI.Distance(posJ);
                    if (dblDist > dblGreatestDistance)
                        dblGreatestDistance = dblDist;
                }
            }

            return dblGreatestDistance;
        }



        /// <summary>
        /// Returns the highest speed over the iCount - 1 segments ending at the newest point,
        /// recomputed from stored distance and signed time. A zero gap gives 0 and a negative gap
        /// gives a negative speed, so neither can be the maximum.
        /// </summary>
        public double GreatestSpeed(int iCount)
        {
            double dblGreatest = 0;
            int iBufSize = BufferSize;
            int iTotalCount = Count;

            for (int i = 0; i < iCount - 1; i++)
            {
                // Counting from the oldest, point Count - 2 - i starts the i-th segment back from
                // the newest.
                int iCacheIndex = (m_iBufStart + (iTotalCount - 2 - i)) % iBufSize;

                double dblDistance = m_arrDistanceToNext[iCacheIndex];
                double dblTime = m_arrTimeToNext[iCacheIndex];
                double dblSpeed = dblTime != 0 ? dblDistance / dblTime : 0;
                if (dblSpeed > dblGreatest)
                    dblGreatest = dblSpeed;
            }

            return dblGreatest;
        }



        /// <summary>
        /// Averages latitude, longitude and altitude over points iStartIndex to iStartIndex +
        /// iLength - 1. Invalid points are left out of both the sums and the divisor, but a valid
        /// point with no position still counts in the divisor. With no valid points the result is
        /// all zeros; the Position constructor here takes longitude first.
        /// </summary>
        public virtual Position AveragePosition(int iStartIndex, int iLength)
        {
            double dLat = 0;
            double dLong = 0;
            double dAlt = 0;
            int iRemoveCount = 0;

            // iLength is the number of points averaged from iStartIndex.
            for (int i = iStartIndex; i < iStartIndex + iLength; i++)
            {
                TrackPoint tp = Peek(i);
                if (!tp.Valid)
                {
                    iRemoveCount++;
                    continue;
                }

                Position pos = tp.Position;
                if (pos != null)
                {
                    dLat += pos.Latitude;
                    dLong += pos.Longitude;
                    dAlt += pos.Altitude;
                }
            }

            iLength -= iRemoveCount;
            double dblLong = 0;
            double dblLat = 0;
            double dblAlt = 0;

            if (iLength > 0)
            {
                dblLong = dLong / iLength;
                dblLat = dLat / iLength;
                dblAlt = dAlt / iLength;
            }

            return new Position(dblLong, dblLat, dblAlt);
        }



        public int Count
        {
            get
            {
                // Without the special case, a full buffer would report 0 because the difference
                // equals BufferSize. Example: size 5, start 2 and end 7 give 5; start 2 and end 4
                // give 2.
                return m_iBufEnd - m_iBufStart == BufferSize ? BufferSize : (m_iBufEnd - m_iBufStart) % BufferSize;
            }
        }



        public int BufferSize
        {
            get
            {
                return m_arrModTPs.Length;
            }
        }



        public bool IsFull
        {
            get
            {
                return BufferSize == Count;
            }
        }
    }
}
