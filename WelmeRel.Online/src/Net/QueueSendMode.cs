/*
 * Chooses whether queue sending is forced synchronous, forced asynchronous, or asynchronous on
 * reply.
 */
namespace WelmeRel.Online.Net
{
    public enum QueueSendMode
    {
        ForceSync = 0,
        ForceAsync = 1,
        AsyncOnReply = 2
    }
}
