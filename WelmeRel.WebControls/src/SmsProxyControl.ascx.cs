using System;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Text;
using Privitix.Web;
using Privitix.Web.UI;
using Privitix.Message;

using WelmeRel.Online;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Directory;
using WelmeRel.Client;
using WelmeRel.Deploy;
using Privitix.Nmea;
using Privitix.Nmea.Command;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// This control allows users to configure the SMS proxy and send a test SMS
    /// </summary>
	public partial class SmsProxyControl : UserControlBase
	{
        /// <summary>
        /// One static logger is shared by all instances of this control; it is used only by
        /// HandleError.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Captions, validator messages and the link are reset from the server language table on
		/// every load, postbacks included.
		/// </summary>
		protected override void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
            RegExpValidatorUsername.ErrorMessage = Lang.Server["SMSPROXYCONTROL_ERROR_INVALIDUSERNAME"];
            RegExpValPwd.ErrorMessage = Lang.Server["SMSPROXYCONTROL_ERROR_INVALIDPWD"];
            CompareValPwd.ErrorMessage = Lang.Server["SMSPROXYCONTROL_ERROR_PWDMATCH"];
            LinkWelmeRelSMS.HRef = Lang.Server["SMSPROXYCONTROL_SMS_INFO_HTTPLINK"];
            LinkWelmeRelSMS.InnerText = Lang.Server["SMSPROXYCONTROL_SMS_INFO_HTTPLINKNAME"];
            btnSendTestSMS.Value = Lang.Server["SMSPROXYCONTROL_BTN_SEND_TEST_SMS"];
            btnSave.Value = Lang.Server["SMSPROXYCONTROL_BTN_SAVE"];
            tbTestMessage.Value = Lang.Server["SMSPROXYCONTROL_SMSTEST_MESSAGE"];
            LabelTestPhoneNumberError.Attributes["style"] = "color:#FF0000";

            // Disabled inputs are not posted back, so the test text always comes from the language
            // table set just above.
            tbTestMessage.Disabled = true;  // We don't really want the test message text to be editable
		}

        /// <summary>
        /// Sends a fixed test text to the entered number through the local server. The number is
        /// routed via an existing WelmeRel device that has it, or else via a shared temporary
        /// device owned by the SMS test user.
        /// </summary>
        protected void btnSendTestSMS_ServerClick(object sender, EventArgs e)
        {
            try
            {
                // First of all clear output from any previous operation (Sending a test SMS)
                spTestSendSMSServerMessage.InnerText = "";
                // Resets any red error styling left on the span by HandleError from an earlier
                // attempt.
                spTestSendSMSServerMessage.Attributes["style"] = "color:#000000";
                LabelTestPhoneNumberError.Visible = false;
                
                MSISDN? msisdn;

                // Verify the test phone number is of valid format, otherwise we can't send a message!
                if (!MSISDN.TryParse(this.tbTestPhoneNumber.Value, out msisdn))
                {
                    this.LabelTestPhoneNumberError.Text = Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_MSISDNFORMAT"];
                    this.LabelTestPhoneNumberError.Visible = true;
                    return;
                }

                // Verify the test phone number is different from the SmsProxy's MSISDN, otherwise our test message
                // will be interpreted as a command and no SMS will actually be sent
                if (tbMSISDN.Value != null && tbTestPhoneNumber.Value != null)
                {
                    // This is a plain string compare, so the same number written in a different
                    // form is not caught here.
                    if (tbMSISDN.Value.Equals(tbTestPhoneNumber.Value))
                    {
                        // A null exception means nothing is logged and only the localized text is
                        // shown.
                        HandleError(null, false, Lang.Server["SMSPROXYCONTROL_ERROR_SAME_NUMBER_AS_SMSPROXY"]);
                        return;
                    }
                }

                // Check if the SMS test user exists. If not, create it.
                GateUser smstestuser = new GateUser();
                try
                {
                    // The test user is created only once, on first use, and left deactivated so it
                    // cannot be used to log in.
                    smstestuser.LoadByUsername(User.SMSTEST_USERNAME);
                }
                catch (UserNotFoundException)
                {
                    smstestuser.Username = User.SMSTEST_USERNAME;
                    smstestuser.IsActivated = false;
                    smstestuser.Update();
                }

                // Check if we have a device for sending these SMS test messages.
                // First check if the test phone number exists as an existing device. If so use that device.
                bool bExistingDevice = true; // Initially assume the test phone number belongs to an existing device

                Device tmpdevice = new Device();
                try
                {
                    // A number held by a real device takes priority over the temporary device.
                    tmpdevice.LoadByMSISDN(msisdn.Value);
                }
                catch (DeviceNotFoundException)
                {
                    bExistingDevice = false;
                }

                if (!bExistingDevice)
                {
                    // We want to send it via a temporary device then
                    try
                    {
                        // The temporary device is reused between tests, so only one
                        // "_SMSTESTDEVICE" row exists for the test user.
                        tmpdevice.LoadByNameAndOwner("_SMSTESTDEVICE", smstestuser);
                    }
                    catch (DeviceNotFoundException)
                    {
                        tmpdevice.DeviceName = "_SMSTESTDEVICE";
                        tmpdevice.DeviceOwnerID = smstestuser.ID;
                        tmpdevice.ProtocolID = "WelmeRel";
                    }

                    // Update MSISDN
                    tmpdevice.MSISDN = msisdn.Value;
                    // The device must be saved before the route is built, so that a new device
                    // gets the ID the route uses.
                    tmpdevice.Update();
                }
                else
                {
                    // Check for protocol.
                    // If protocol is not WelmeRel, we cannot use that device for the test.
                    if (tmpdevice.ProtocolID != "WelmeRel")
                    {
                        // Inform the user that we can't make this test by using that phone number
                        HandleError(null, false, Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_EXISTING_DEVICE_WRONG_PROTOCOL"]);
                        // Nothing has been changed yet on this path, so returning here leaves no
                        // state to undo.
                        return;
                    }
                }

                // Create ROUTE object for the device, routing the message over SMS.
                ROUTE route = new ROUTE("device", tmpdevice.ID.ToString(), "sms");

                // Create plain text command carrying the test SMS
                PlainTextCmdBuilder cmd = new PlainTextCmdBuilder(route, tbTestMessage.Value);

                // Connect to local WelmeRel Server
                WelmeRelClientCmd welmeRelClient = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                // Connects with the system account rather than the logged-in user's credentials.
                welmeRelClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);

                // Send it
                welmeRelClient.CmdToServer(cmd);
                // If CmdToServer throws, this Disconnect is skipped and the connection is not
                // closed here.
                welmeRelClient.Disconnect();

                // Clearing the number stops the temporary device from matching this phone later.
                // It is skipped if sending throws, so the number then stays on the device until
                // the next test overwrites it.
                if (!bExistingDevice)   // Clear the phone number from the temporary device
                {
                    tmpdevice.MSISDN = MSISDN.Empty;  // Clear phone number from the device that was used just for this test
                    tmpdevice.Update();
                }

                spTestSendSMSServerMessage.InnerText = Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_SEND_OK"];
            }
            catch (GateCmdException ex)
            {
                // Only command errors show the exception text to the user; the other errors show
                // just the localized message.
                HandleError(ex, true, Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_ON_SEND"]);
            }
            catch (GateNoResponseException ex)
            {
                HandleError(ex, false, Lang.Server["SMSPROXYCONTROL_ERROR_NO_SERVER_RESPONSE"]);
            }
            catch (GateDisconnectedException ex)
            {
                HandleError(ex, false, Lang.Server["SMSPROXYCONTROL_ERROR_CLIENT_WAS_DISCONNECTED"]);
            }
            catch (Exception ex)
            {
                HandleError(ex, false, Lang.Server["ERROR_UNKNOWN_EXCEPTION"]);
            }
        }

        /// <summary>
        /// Writes the message into the result span in red and logs the exception when one is given.
        /// With a null message and no shown exception, the span is cleared but still styled red.
        /// </summary>
        private void HandleError(Exception ex, bool bShowException, string strDisplayMessage)
        {
            string strErrorMessage = "";

            if (strDisplayMessage != null)
                strErrorMessage += strDisplayMessage;

            if (ex != null)
            {
                // Log exception
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error(ex.ToString());

                if (bShowException)
                {
                    // Add exception message to display message
                    strErrorMessage += " Error message: " + ex.Message;
                }
            }

            // Trim removes the stray space left when the display message is empty but the
            // exception text is appended.
            strErrorMessage = strErrorMessage.Trim();
            spTestSendSMSServerMessage.InnerText = strErrorMessage;
            spTestSendSMSServerMessage.Attributes["style"] = "color:#FF0000";
        }

	}
}
