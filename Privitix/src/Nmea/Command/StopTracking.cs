/*
 * Builds a _StopTracking command and attaches the given route to it through SetRoute.
 */
using Privitix.Geo;

namespace Privitix.Nmea.Command
{
    public class StopTracking : FRCMD
    {
        public StopTracking(ROUTE route) 
            : base(null, "_StopTracking", 0)
        {
            SetRoute(route);
        }
    }
}
