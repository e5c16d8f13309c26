/*
 * Keeps an obsolete script-registration API in place with no behavior. Every registration method
 * is empty, and DefaultCulture always returns the invariant culture and ignores assignments. The
 * Obsolete attributes only raise compiler warnings at call sites, so existing callers still build
 * and run unchanged.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace Privitix.Web
{
    [Obsolete("2016-02-15")]
    public class ScriptManager
    {
        [Obsolete("2016-02-15")]
        public ScriptManager() { }

		[Obsolete("2016-02-03: NOP")]
		public void RegisterCustomScripts(string strPath, HttpContext context)
		{
		}

        [Obsolete("2016-02-03: NOP")]
        public CultureInfo DefaultCulture
        {
            get
            {
                return CultureInfo.InvariantCulture;
            }
            set
            {
            }
        }

		[Obsolete("2016-02-03: NOP - Only Reporting plugin called (Query Control) this.")]
		public void RegisterScriptIncludes(ScriptIncludes scripts, Page page, CompressMode compress)
		{
		}

		[Obsolete("2016-02-03: NOP")]
		public void RegisterScriptIncludes(CommonScriptIncludes cmScripts, WelmeRelScriptIncludes ggScript, GMapScriptIncludes gmScripts, ThirdPartScriptIncludes tpScripts, Page page, CompressMode compress)
		{
		}

		[Obsolete("2016-02-03: NOP")]
		public void RegisterServiceInclude(ServiceIncludes services, int iApplicationId, string strLangModuleName, Page page)
		{
		}

		[Obsolete("2016-02-03: NOP")]
		public void RegisterServiceInclude(ServiceIncludes services, int iApplicationId, string strLangModuleName, Page page, CompressMode compress)
		{
		}
	}
}
