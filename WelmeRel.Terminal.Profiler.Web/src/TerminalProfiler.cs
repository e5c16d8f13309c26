/*
 * Adds the profiler's JavaScript file to the hosting page as a startup script, on first load and
 * on postbacks alike, since the flag is ignored.
 */
using System;
using System.Web.UI;
using Privitix.Web.UI;

namespace WelmeRel.Terminal.Profiler.Web
{
	public class TerminalProfiler : UserControlBase, ILayoutContent
	{
        /// <summary>
        /// Registers the profiler's client script on the page once.
        /// </summary>
        public void OnLoaded(bool bIsPostBack)
        {
            // The check is keyed by this control's type and a fixed key, so several instances on
            // one page emit the script tag only once.
            if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "terminal_profiler"))
            {
                // The script path is relative, so the browser resolves it against the requesting
                // page's URL.
                Page.ClientScript.RegisterStartupScript(
                    GetType(),
                    "terminal_profiler",
                    String.Format(@"<script type=""text/javascript"" src=""..\Resources\ScriptPlugins\com.WelmeRel\TerminalWindow\Profiler\TerminalProfiler.js""></script>", ClientID)
                    );
            }
        }
	}
}
