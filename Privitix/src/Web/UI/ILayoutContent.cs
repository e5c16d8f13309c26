/*
 * Content in a layout is told when it has loaded; the V2 contract adds unloading and passes the
 * page and its arguments.
 */
namespace Privitix.Web.UI
{
    using System.Collections.Specialized;

    public interface ILayoutContent
    {
        void OnLoaded(bool bIsPostBack);
    }

    public interface ILayoutContentV2 : ILayoutContent
    {
        void OnUnload();
        void OnLoaded(bool bIsPostback, PageBase page, NameValueCollection args);
    }
}
