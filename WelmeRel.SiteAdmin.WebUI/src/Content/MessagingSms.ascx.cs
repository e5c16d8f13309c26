/*
 * Hosts SmsRoutingControl and passes every load, first request or postback, straight to it, so all
 * SMS routing behaviour lives in that control.
 */
#region

using System;
using Privitix.Web.UI;
using System.Web.UI;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public class MessagingSms : UserControl, ILayoutContent
    {
        #region Controls

        protected WelmeRel.WebControls.SmsRoutingControl SmsRoutingControl;

        #endregion

        #region Public methods

        public void OnLoaded(Boolean bIsPostBack)
        {
            this.SmsRoutingControl.OnLoaded(bIsPostBack);
        }

        #endregion
    }
}
