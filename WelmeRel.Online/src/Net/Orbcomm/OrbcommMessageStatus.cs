/*
 * Message status codes; UNKNOWN is -1 and ALL is 0, and no member has the value 8.
 */
namespace WelmeRel.Online.Net.Orbcomm
{
    public enum OrbcommMessageStatus
    {
        UNKNOWN = -1,
        ALL = 0,
        PENDING = 1,
        RECEIVED_OMS = 2,
        DELIVERED = 3,
        IN_TRANSIT = 4,
        SCHEDULED = 5,
        MOBILE_ORIGINATED = 6,
        EXHAUSTED = 7,
        UNDELIVERABLE = 9
    }
}
