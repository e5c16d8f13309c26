/*
 * Declares a user control whose code-behind adds nothing to UserControlBase.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WelmeRel.WebControls
{
    public class DeviceCommandStatusControl : Privitix.Web.UI.UserControlBase
    {
        
    }
}
