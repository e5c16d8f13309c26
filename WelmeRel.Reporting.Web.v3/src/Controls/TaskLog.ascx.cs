/*
 * Declares a Web Forms user control whose page-load handler is empty, so this code adds no
 * server-side behaviour of its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class TaskLog : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
