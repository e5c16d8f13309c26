using static Privitix.Localization.Language;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;
using Privitix.Directory;

namespace WelmeRel.WebControls
{
    public partial class MapManagerControl : UserControlBase
    {
    }
}
