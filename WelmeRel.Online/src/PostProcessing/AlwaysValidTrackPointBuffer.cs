/*
 * Averages a range of buffered track points and, when the base average gives NaN for latitude or
 * longitude, computes its own average instead. The fallback sums only points whose position is
 * neither null nor equal to an all-zero position, and divides by the count of those points. The
 * constructor also sets the inherited m_bForceValid flag.
 */
using System;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing
{
    class AlwaysValidTrackPointBuffer : TrackPointBuffer
    {

        public AlwaysValidTrackPointBuffer(int iSize)
            : base(iSize)
        {
            m_bForceValid = true;
        }

        public override Position AveragePosition(int iStartIndex, int iLength)
        {
            Position p = base.AveragePosition(iStartIndex, iLength);
            if (double.IsNaN(p.Latitude) || double.IsNaN(p.Longitude))
            {
                // due to conversion error in Circuler Buffer causing NaN when LongMaxValue != 0 or ShortMaxValue!=0.
                double dLat = 0;
                double dLon = 0;
                double dAlt = 0;
                int iEmptyPosition = 0;
                Position no = new Position(0, 0, 0);
                // The loop runs from iStartIndex up to iStartIndex + iLength, so it covers
                // iLength points.
                for (int i = iStartIndex; i < iStartIndex + iLength; i++)
                {
                    TrackPoint tp = Peek(i);
                    Position pos = tp.Position;
                    if (pos != null && !pos.Equals(no))
                    {
                        dLat += pos.Latitude;
                        dLon += pos.Longitude;
                        dAlt += pos.Altitude;
                    }
                    else
                    {
                        iEmptyPosition++;
                    }
                }
                // Example: iLength 5 with two null or zero positions divides the sums by 3, so
                // skipped points do not pull the average toward zero.
                iLength = iLength - iEmptyPosition;
                p = new Position(dLon / iLength, dLat / iLength, dAlt / iLength);
            }
            return p;
        }
    }
}
