/*
 * A layout content user control whose load callback ignores the postback flag and does nothing.
 */
using Privitix.Web.UI;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class JobViewer : UserControlBase, ILayoutContent
    {

        public void OnLoaded(bool bIsPostBack)
        {


        }
    }
}
