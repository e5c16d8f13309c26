/*
 * Hosts JSSettingsControl1; the empty load handler leaves all behaviour to that control.
 */
#region

using System;
using System.Web.UI;

#endregion

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public class SettingsScript : UserControl
    {
        protected WelmeRel.WebControls.JSSettingsControl JSSettingsControl1;

        protected void Page_Load(object sender, EventArgs e)
        { }
    }
}
