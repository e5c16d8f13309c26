/*
 * Tab layout pages load their layout, optionally reloading it, resolve an alias to an index pair,
 * and navigate to a tab and page with arguments.
 */
namespace Privitix.Web.UI
{
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Collections.Specialized;

    public interface ITabLayoutPage
    {
        TabLayout LoadLayout(bool bReload);
        KeyValuePair<int, int> GetPageIndex(string strAlias);
        void NavigateTo(int iTabInx, int iPageInx, NameValueCollection args);
    }
}
