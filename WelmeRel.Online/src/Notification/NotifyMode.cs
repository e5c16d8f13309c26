/*
 * Notification modes, running from None (0) to NotifyEnd (3).
 */
namespace WelmeRel.Online.Notification
{
    public enum NotifyMode
    {
        None = 0,
        Notify = 1,
        Pending = 2,
        NotifyEnd = 3
    }
}
