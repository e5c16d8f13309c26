/*
 * Store that takes a push message and returns an item of the same type.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public interface IPushStore<T> where T : IPushMessage
    {
        T UpdateStore(T item);
    }
}
