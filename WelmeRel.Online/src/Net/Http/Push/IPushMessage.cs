/*
 * Push message contract exposing a long ID and a Route.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public interface IPushMessage
    {
        long ID { get; }
        Route Route { get; }
    }
}
