/*
 * Creates a GenericHttpHandler for a namespace string and releases a handler after use.
 */
namespace WelmeRel.Online.Net.Http.Rpc
{
    public interface IRpcHandlerFactory
    {
        GenericHttpHandler Create(string strNamespace);
        void Release(GenericHttpHandler instance);
    }
}
