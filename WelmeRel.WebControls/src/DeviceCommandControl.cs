/*
 * Declares a single DeviceCommandStatusControl child field and adds no logic.
 */
using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
   public class DeviceCommandControl : UserControlBase
   {
      protected DeviceCommandStatusControl DeviceCommandStatusControl;
   }
}
