/*
 * Layout content that only hosts the impersonation login control.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public class NmeaListeners : Privitix.Web.UI.UserControlBase, Privitix.Web.UI.ILayoutContent
    {
        protected LoginImpersonateControl ImpersonateLogin;

        #region ILayoutContent
        /// <summary>
        /// Empty, so loading and postback add nothing.
        /// </summary>
        public void OnLoaded(bool bIsPostBack)
        {
        }
        #endregion
    }
}
