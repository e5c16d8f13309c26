/*
 * Publisher that can be started and stopped and that exposes an OnMessagesAvailable event.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public interface IPushPublisher
    {
        event MessagesAvailableHandler OnMessagesAvailable;
        void Start();
        void Stop();
    }
}
