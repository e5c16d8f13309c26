namespace Privitix.Web.Services
{
    /// <summary>
    /// A per-session service facade (ServiceFacadeBase), created by IServiceFacadeFactory.
    /// </summary>
    public interface IServiceFacade
    {
    }
}
