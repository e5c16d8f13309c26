/*
 * How a virtual track is made: Auto or Manual, with Undefined as -1.
 */
namespace WelmeRel.Online.VirtualTrack
{
    public enum VirtualTrackKind
    {
        Undefined = -1,
        Auto = 0,
        Manual = 1
    }
}
