/*
 * Message flag values; ALL is 0 and UNKNOWN is -1.
 */
namespace WelmeRel.Online.Net.Orbcomm
{
    public enum OrbcommMessageFlag
    {
        UNKNOWN = -1,
        ALL = 0,
        READ = 1,
        UNREAD = 2,
        DELETED = 3
    }
}
