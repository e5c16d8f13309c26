using static Privitix.Localization.Language;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
    public partial class JSSettingsControl : UserControlBase
    {
    }
}
