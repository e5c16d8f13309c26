/*
 * Builds a routed "_StopTracking" command that carries no other fields.
 */
namespace Privitix.Nmea.Command
{
    public class StopTracking : FRCMD {
        public StopTracking(ROUTE route) : base(null, "_StopTracking") {
            // Set route
            this.SetRoute(route);
        }
    }
}
