/*
 * Payload encoding, ASCII (0) or binary (1), with UNKNOWN as -1.
 */
namespace WelmeRel.Online.Net.Orbcomm
{
    public enum OrbcommMessageEncoding
    {
        UNKNOWN = -1,
        ASCII = 0,
        BINARY = 1
    }
}
