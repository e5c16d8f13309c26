/*
 * Adds nothing but a ServiceIncludes override returning the same value as DeviceManagerControl.
 */
using Privitix.Web;
using Privitix.Web.UI;

namespace WelmeRel.WebControls {
   public class DeviceMappingManagerControl : UserControlBase {
      protected override ServiceIncludes ServiceIncludes {
         get {
            return ServiceIncludes.WelmeRelService;
         }
      }
   }
}
