/*
 * Data kind for a route: all data, GPRMC or FRPOS.
 */
namespace WelmeRel.Online.Net
{
    public enum RouteDataType
    {
        AllData = 0,
        GPRMC = 1,
        FRPOS = 2
    }
}
