/*
 * Factory that creates and releases publishers of one IPushPublisher type.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public interface IPushPublisherFactory<T> where T : IPushPublisher
    {
        T Create();
        void Release(T pushPublisher);
    }
}
