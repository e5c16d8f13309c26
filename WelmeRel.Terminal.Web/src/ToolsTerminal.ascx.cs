/*
 * Once per page, adds a startup script tag for the terminal window script, whose URL carries the
 * file version of the assembly holding TerminalManager so a new build changes the URL.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;

namespace WelmeRel.Terminal
{
    public class ToolsTerminal : UserControl, ILayoutContent
    {
        protected UserControl TerminalSearch1;

        #region ILayoutContent Members

        public void OnLoaded(bool bIsPostBack)
        {
            // Skips the version lookup and registration if this type and key are already
            // registered.
            if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "tools_terminal"))
            {
                string sVersion = "0.0.0.0";
                // If reading the version throws, the default stays and the URL ends in v=0.0.0.0.
                try
                {
                    sVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(TerminalManager).Assembly.Location).FileVersion;
                }
                catch
                {
                }

                Page.ClientScript.RegisterStartupScript(GetType(), "tools_terminal", "<script type=\"text/javascript\" src=\"..\\Resources\\ScriptPlugins\\com.WelmeRel\\TerminalWindow\\Terminal.js?v=" + sVersion + "\"></script>");
            }
        }

        #endregion
    }
}
