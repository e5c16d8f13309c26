/*
 * Message direction, mobile originated or mobile terminated, with UNKNOWN as -1.
 */
namespace WelmeRel.Online.Net.Orbcomm
{
    public enum OrbcommMessageDirection
    {
        UNKNOWN = -1,
        MOBILE_ORIGINATED = 1,
        MOBILE_TERMINATED = 2
    }
}
