/*
 * Push message that decides, per session and subscription ID, whether it accepts that ID.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public interface ISubscribedPushMessage : IPushMessage
    {
        bool AcceptID(Privitix.Directory.Session session, long subscriptionID);
    }
}
