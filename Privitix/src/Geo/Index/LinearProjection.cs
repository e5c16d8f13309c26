/*
 * Converts between longitude/latitude positions and integer points on an N-by-N grid, mapping
 * longitude's 360 degrees and latitude's 180 linearly onto 0..N.
 */
using System;

namespace Privitix.Geo.Index
{
    public class LinearProjection : IProjection
    {
        public void PointToPosition(out Position position, int x, int y, int N)
        {
            // Clamping to 0..N keeps results inside -180..180 and -90..90; with N=360, x=90 gives
            // -90.
            x = Math.Max(Math.Min(x, N), 0);
            y = Math.Max(Math.Min(y, N), 0);

            double longitude = ((double)x / (((double)N) / 360)) - 180.0;
            double latitude = ((double)y / (((double)N) / 180)) - 90.0;
            position = new Position(longitude, latitude);
        }

        public void PositionToPoint(Position position, out int x, out int y, int N)
        {

            // Truncation drops the fraction; with N=360, longitude -179.5 gives x=0.
            x = (int)Math.Truncate(((180.0 + position.Longitude) * N / 360));
            y = (int)Math.Truncate(((90.0 + position.Latitude) * N / 180));

        }

    }
}
