/*
 * Registers a loadable, installable import plugin named "Template". Its user interface is the user
 * control at the virtual path below; all other behaviour comes from ImportPluginBase.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Privitix.Reflection;

using Privitix.Web.UI;

using NLog;

using WelmeRel.Import;

namespace WelmeRel.WebControls.Import
{
    /// <summary>
    /// Template import plugin.
    /// </summary>
    [Privitix.Reflection.Loadable(Installable = true, Description = "Template import plugin.")]
    public class TemplateImportPlugin : ImportPluginBase
    {
        public override string Name
        {
            get { return "Template"; }
        }

        public override string VirtualASCXFilePath
        { 
            // An app-relative path, resolved from the application root.
            get { return "~/WebControls/Import/TemplateImportControl.ascx"; }
        }
    }
}
