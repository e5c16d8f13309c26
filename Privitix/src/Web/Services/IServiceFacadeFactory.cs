/*
 * Creates service facades for a session ID and takes them back through Release.
 */
namespace Privitix.Web.Services
{
    public interface IServiceFacadeFactory<T> where T : IServiceFacade
    {
        T Create(int iSessionID);
        void Release(T facade);
    }
}
