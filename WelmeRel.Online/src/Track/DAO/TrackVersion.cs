/*
 * Track storage versions: Old is 0, followed by V5 and V6.
 */
namespace WelmeRel.Online.Track.DAO
{
    public enum TrackVersion
    {
        Old = 0,
        V5 = 1,
        V6 = 2
    }
}
