/*
 * Declares how the web layer gets an application's path for either its main or its mobile front
 * end.
 */
namespace Privitix.Web.Application
{
    using System.Web;
    using Privitix.Directory.Security;
    using Services;
    using System.Web.Services;

    public interface IWebApplication
    {
        string GetApplicationPath(WebApplicationType type);
    }

    public enum WebApplicationType
    {
        Main,
        Mobile
    }
}
