/*
 * Stands in for the old map settings control. When it is loaded, it only logs an error telling the
 * administrator to install the separate Google Maps plugin; it loads no settings.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;
using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Deprecated. Google Maps v3 is a separate plugin and supplies its own control
    /// </summary>
    [Obsolete("Deprecated. Google Maps v3 is a separate plugin and supplies its own control")]
    public partial class GoogleSettingsControl : UserControlBase, ILayoutContent
    {
        public void OnLoaded( bool bIsPostBack )
        {
          m_nlog.Error("Deprecated Google Settings v2 control. Install separate Google Maps plugin!");
        }

        /// <summary>
        /// One logger shared by every instance of the control.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    }
}
