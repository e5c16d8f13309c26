/*
 * Fills DropDownListAPINamespaces on every load with the file names of the worker scripting API
 * .js files under the application's CallaVexScripts folder, leaving out core.js. It also exposes
 * the Administration language module as Lang.
 */
using static Privitix.Localization.Language;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Web.UI;
using WelmeRel.VehicleTracker.WebUI;
using Privitix.Directory;
using Privitix.DAO;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class ScriptEditorObjectsPanel : PageBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected HtmlForm FormManageAPINamespaces;
        protected DropDownList DropDownListAPINamespaces;

        public Module Lang
        {
            get
            {
                return WebContext.Locale.Lang["Administration"];
            }
        }

        /// <summary>
        /// Runs on postbacks too, so the list is cleared first to avoid duplicate items. Any IO
        /// error is logged and leaves the list empty or partly filled.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Load namespaces
            try
            {
                DropDownListAPINamespaces.Items.Clear();
                String sDirectory = m_GetOnlineScriptsDir() + @"\WelmeRel.VehicleTracker\scripting\api\worker\";
                foreach (String strLibItemFile in System.IO.Directory.GetFiles(sDirectory, "*.js"))
                {
                    // Contains matches anywhere in the full path, so any file whose name ends in
                    // core.js, such as mycore.js, is also left out.
                    if (!strLibItemFile.Contains("core.js"))
                    {
                        DropDownListAPINamespaces.Items.Add(System.IO.Path.GetFileName(strLibItemFile));
                    }
                }
            }
            catch (Exception exception)
            {
                m_nlog.ErrorException("Error loading Scripting API Libs", exception);
            }
        }

        /// <summary>
        /// Maps the application root with MapPath and appends CallaVexScripts. The folder's
        /// existence is not checked here, so a missing folder surfaces as an exception logged in
        /// OnLoad.
        /// </summary>
        private String m_GetOnlineScriptsDir()
        {
            string rootPath = HttpContext.Current.Server.MapPath("~");
            var dir = new System.IO.DirectoryInfo(System.IO.Path.Combine(rootPath, "CallaVexScripts"));

            return dir.FullName;
        }
    }
}
