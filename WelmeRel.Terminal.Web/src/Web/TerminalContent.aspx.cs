using System;
using Privitix.Web.UI;

namespace WelmeRel.Terminal.Web
{
    /// <summary>
    /// Page that declares the `Terminal1` user control; its load handler does nothing.
    /// </summary>
    public class TerminalContent : PageBase
    {
        protected System.Web.UI.UserControl Terminal1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
