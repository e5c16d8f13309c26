/*
 * Event signature: the sending MessagePublisher plus any number of push messages.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public delegate void MessagesAvailableHandler(MessagePublisher sender, params IPushMessage[] message);
}
