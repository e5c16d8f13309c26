/*
 * Position relative to a geofence: Undefined is 0, Inside is 1 and Outside is 2.
 */
using Privitix.Directory;
using Privitix.Directory.DAO;
using WelmeRel.Online.DAO;
using Privitix.Nmea.Command;
using Privitix.Nmea;
using WelmeRel.Online.Directory;
using Privitix.Geo;
using WelmeRel.Online.Net.Direct;

namespace WelmeRel.Online.Geofence
{
    public enum GeofenceAction
    {
        Undefined = 0,
        Inside = 1,
        Outside = 2
    }
}
