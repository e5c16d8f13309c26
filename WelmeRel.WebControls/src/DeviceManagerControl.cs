/*
 * Holds the fields of a device edit form and its command status child. On load it runs the base
 * Page_Load first, then sets the MSISDN validator's error text from the localized server strings.
 * It returns the same service-include value as the device mapping control.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privitix.Web;
using Privitix.Web.UI;

namespace WelmeRel.WebControls {
   public class DeviceManagerControl : UserControlBase {
      protected HtmlInputText tbDeviceName;
      protected HtmlInputText tbIMEI;
      protected HtmlInputText tbMSISDN;
      protected HtmlInputText tbGPRSAPN;
      protected HtmlInputText tbGPRSUsername;
      protected HtmlInputText tbGPRSPwd;
      protected RegularExpressionValidator ValidateMSISDN;
      protected HtmlInputButton btnUpdate;
      protected HtmlInputButton btnAddNew;
      protected HtmlInputButton btnCancel;
      protected HtmlInputButton btnSendCommand;
      protected DeviceCommandStatusControl DeviceCommandStatusControl;

      protected override void Page_Load(object sender, EventArgs e) {
         base.Page_Load(sender, e);
         // Set on every load, postbacks included, so the validator always carries the localized
         // text.
         ValidateMSISDN.ErrorMessage = Lang.Server["DEVICEMANAGERCONTROL_ERROR_MSISDNFORMAT"];
      }

      protected override ServiceIncludes ServiceIncludes {
         get {
            return ServiceIncludes.WelmeRelService;
         }
      }
   }
}
