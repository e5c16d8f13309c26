/*
 * Declares a user control that adds nothing to its base class except an empty public parameterless
 * constructor.
 */
using System.Web;
using System.Web.UI.WebControls;
using Privitix.Web.UI;

namespace WelmeRel.CloudMade.Web.Controls {
    public class CloudMadeConfigurationControl : UserControlBase {

        public CloudMadeConfigurationControl() {
        }
    }
}
