using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using WelmeRel;
using WelmeRel.Client;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.MessageLimitations;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using WelmeRel.WebControls.Providers;
using WelmeRel.WebControls.Providers.Controls;

using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Web.UI;
using Privitix.Message;
using Privitix.Validation;
using Privitix.DAO;

using NLog; 

namespace WelmeRel.WebControls 
{
	/// <summary>
	///		ASP.NET Web control to show the current 
	///	state of the SMS proxy on the server and some
	///	test capabilities. 
	/// </summary>
	public class SmsRoutingControl : UserControlBase, ILayoutContent
	{
		protected Panel PanelStatus;
		protected Label LabelStatus;
		protected SmsRoutes EditProviderRules;
		protected PlaceHolder PlaceHolderSMSLimitatitons;
		protected HtmlInputText txtMessagesAllowed;
		protected HtmlInputText txtAlertEmailAddress;
		protected Button ButtonSaveMessageLimit;
		protected PlaceHolder PlaceHolderTestSMS;
		protected TextBox TextBoxTestPhoneNumber;
		protected Label LabelTestPhoneNumberError;
		protected TextBox TextBoxTestMessage;
		protected Button ButtonPreviewSelectedProvider;
		protected Button ButtonSendTestSMS;

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Called when the layout has been loaded.
		/// </summary>
		/// <param name="bIsPostBack">
		///	True if we are posting this layout. Is
		/// false if we are visiting the page for the first time. 
		/// </param>
		public void OnLoaded(bool bIsPostBack)
		{
			// Stored limits are bound only on the first visit, so values the user posted are not
			// overwritten on a postback.
			if (!bIsPostBack)
			{
				// Only perform this on the first instance
				this.m_BindMessageLimitControls();
			}

			ButtonSaveMessageLimit.Text = Lang.Server["SMSPROXYCONTROL_BTN_SAVE"];
			ButtonSendTestSMS.Text = Lang.Server["SMSPROXYCONTROL_BTN_SEND_TEST_SMS"];
			ButtonPreviewSelectedProvider.Text = Lang.Server["SMSPROXYCONTROL_BTN_PREVIEW_SELECTED_PROVIDER"];
			if (!bIsPostBack)
			{
				TextBoxTestMessage.Text = Lang.Server["SMSPROXYCONTROL_SMSTEST_MESSAGE"];
			}
			this.LabelTestPhoneNumberError.Attributes["style"] = "color:#FF0000"; 

			// Call OnLoaded in child
			EditProviderRules.OnLoaded(bIsPostBack);

			// Hook up to event to hide and show 
			// test and limitations control. 
			EditProviderRules.PageModeChanged += new WelmeRel.WebControls.Providers.RouteProviderControlBase<SmsRouteProviderBag>.PageModeChangedHandler(EditProviderRules_PageModeChanged);
		}

		/// <summary>
		/// Called when the page mode has changed.
		/// </summary>
		/// <param name="pageMode">
		///	The new mode.
		/// </param>
		protected void EditProviderRules_PageModeChanged(RouteProviderControlBase<SmsRouteProviderBag>.PageMode pageMode)
		{
			// Show or hide these panels depending on page mode
			if (pageMode == RouteProviderControlBase<SmsRouteProviderBag>.PageMode.List)
			{
				// Show test controls
				this.PlaceHolderSMSLimitatitons.Visible = true; 
				// The limitation and test sections are shown only while the provider rules are in
				// List mode and hidden in every other mode.
				this.PlaceHolderTestSMS.Visible = true;

			}
			else
			{
				// Hide test controls
				this.PlaceHolderSMSLimitatitons.Visible = false; 
				this.PlaceHolderTestSMS.Visible = false;
			}
		}

		/// <summary>
		///	Called to send a test SMS message. 
		/// </summary>
		/// <param name="sender">
		///	The sender of the message
		/// </param>
		/// <param name="e">
		///	Additional events
		/// </param>
		protected void ButtonSendTestSMS_Click(object sender, EventArgs e)
		{
			// This test uses a temporary device for the test SMS. This way
			// this will work correctly regardless of any provider rule. 
			Device tempTestDevice = new Device();
			// A dedicated test user and device are used so the message is routed to the given
			// number as a device, whatever the provider rules are.
			GateUser tempTestUser = new GateUser(); 

			try
			{ 
				// Reset errors
				this.m_ResetTestErrorLabels(); 

				// Check that we have a MSISDN for test phone number
				MSISDN? testnumberMSISDN; 
				// If the text is empty or does not parse, the method returns before any user or
				// device is loaded or stored.
				if (String.IsNullOrEmpty(TextBoxTestPhoneNumber.Text) || !MSISDN.TryParse(TextBoxTestPhoneNumber.Text, out testnumberMSISDN))
				{
					// This was not a correct MSISDN. Show error message and return. 
					LabelTestPhoneNumberError.Text = Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_MSISDNFORMAT"];
					LabelTestPhoneNumberError.Visible = true; 
					return;
				}

				// Get or create the temporary test user
				try
				{
					tempTestUser.LoadByUsername(Privitix.Directory.User.SMSTEST_USERNAME); 
				}
				catch (Privitix.Directory.DAO.UserNotFoundException)
				{
					// No user with this username exists. Create a new one. 
					tempTestUser.Username = Privitix.Directory.User.SMSTEST_USERNAME; 
					// A test user created here is never activated.
					tempTestUser.IsActivated = false; 
					tempTestUser.Update(); 
				}

				// Check if we need to create a device. 
				bool deviceAlreadyExists = true;
				try
				{
					// A device already registered with this number is used as it is, provided its
					// protocol is WelmeRel.
					tempTestDevice.LoadByMSISDN(testnumberMSISDN.Value); 
				}
				catch (WelmeRel.Online.DeviceNotFoundException)
				{
					deviceAlreadyExists = false; 
				}
				
				if (!deviceAlreadyExists)
				{
					// Create a new one

					// Try to load a device with the default name. This happen if 
					// the previous cmd to start the device failed. This can happen if
					// somme other device is using the test device number. 
					try
					{
						// A device with this name owned by the test user is left from an earlier
						// run whose number was cleared in the finally block. It is reused instead
						// of creating another one.
						tempTestDevice.LoadByNameAndOwner("_SMSTESTDEVICE", tempTestUser); 
					}
					catch (DeviceNotFoundException)
					{
						// No device with this name exists. Anything else is considered a 
						// database error and we will not see it. 

						// Set defaults
						tempTestDevice.DeviceName = "_SMSTESTDEVICE"; 
						tempTestDevice.DeviceOwnerID = tempTestUser.ID; 
						tempTestDevice.ProtocolID = "WelmeRel"; 
					}

					// The number is stored before sending because the route below addresses the
					// device by its ID.
					tempTestDevice.MSISDN = testnumberMSISDN.Value; 
					tempTestDevice.Update(); 
				}
				else
				{
					// Device with this number already exists in database. 
					// Check if its a device with WelmeRel protocol because
					// only those devices can receive test messages. 
					if (tempTestDevice.ProtocolID != "WelmeRel")
					{
						// The device exists, but has the wrong protocol. 
						// Show error message and return.
						this.m_HandleError(null, false, Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_EXISTING_DEVICE_WRONG_PROTOCOL"]);
						return; 
					}
				}
	
				// Finally send the message to client
				ROUTE route = new ROUTE("device", tempTestDevice.ID.ToString(), "sms");
				// Mono's indentation before the text (tabs after a line break), which a browser posts back, is no part of it.
				PlainTextCmdBuilder cmd = new PlainTextCmdBuilder(route, TextBoxTestMessage.Text.TrimStart('\t'));
				GenericCmd resultCmd = m_ExecuteCmd(cmd); 

				// Success
				TriggerSuccess(Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_SEND_OK"]); 
			}
			catch (GateCommandException exCmd)
			{
				this.m_HandleError(exCmd, true, Lang.Server["SMSPROXYCONTROL_ERROR_SERVER_ERROR"]);
			}
			catch (GateCmdException exCmd2)
			{
			    // This is thrown is something went wrong e.g.cannot connect to client
				this.m_HandleError(exCmd2, true, Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_ON_SEND"]);
			}
			catch (GateNoResponseException exRes)
			{
				this.m_HandleError(exRes, false, Lang.Server["SMSPROXYCONTROL_ERROR_NO_SERVER_RESPONSE"]);
			}
			catch (GateDisconnectedException exDis)
			{
				this.m_HandleError(exDis, false, Lang.Server["SMSPROXYCONTROL_ERROR_CLIENT_WAS_DISCONNECTED"]);
			}
			catch (Exception ex)
			{
				this.m_HandleError(ex, false, Lang.Server["ERROR_UNKNOWN_EXCEPTION"]); 
			}
			finally
			{
				// Cleanup temporary device
				if (!tempTestDevice.IsNew)
				{
					// Only devices owned by the test user lose their number. A device that already
					// had this number and belongs to someone else keeps it.
					if (tempTestDevice.DeviceOwnerID == tempTestUser.ID)
					{
						tempTestDevice.MSISDN = Privitix.Message.MSISDN.Empty; 
						tempTestDevice.Update(); 
					}
				}
			}
		} // End of ButtonSendTestSMS_Click

		/// <summary>
		///	Show which provider will be chosen for message
		///	in the textbox. 
		/// </summary>
		/// <param name="sender">
		///	The sender of the message
		/// </param>
		/// <param name="e">
		///	Additional events
		/// </param>
		protected void ButtonPreviewSelectedProvider_Click(object sender, EventArgs e)
		{
			try
			{
				string providerName = null; 
				MSISDN? testnumberMSISDN = null; 

				// Reset errors
				this.m_ResetTestErrorLabels(); 

				// Check that we have a MSISDN for test phone number
				if (String.IsNullOrEmpty(TextBoxTestPhoneNumber.Text) || !MSISDN.TryParse(TextBoxTestPhoneNumber.Text, out testnumberMSISDN))
				{
					// This was not a correct MSISDN. Show error message and return. 
					LabelTestPhoneNumberError.Text = Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_MSISDNFORMAT"];
					LabelTestPhoneNumberError.Visible = true; 
					return;
				}

				// Build the command 
				MatchSmsRouteProviderCmdBuilder cmdBuilder = new MatchSmsRouteProviderCmdBuilder(testnumberMSISDN.Value.ToString());
				
				// Execute command
				GenericCmd cmdResponse = m_ExecuteCmd(cmdBuilder); 
				
				// Get the provider name
				if (cmdResponse.ParameterCount > 0)
				{
					providerName = cmdResponse.GetParameter(0); 
				}

				// Output to message
				if (String.IsNullOrEmpty(providerName))
				{
					TriggerInfo("No matching provider found."); 
				}
				else
				{ 
					TriggerInfo("Matching provider: " + providerName); 
				}
			}
			catch (GateCommandException exCmd)
			{
				this.m_HandleError(exCmd, true, Lang.Server["SMSPROXYCONTROL_ERROR_SERVER_ERROR"]);
			}
			catch (GateCmdException exCmd2)
			{
			    // This is thrown is something went wrong e.g.cannot connect to client
				this.m_HandleError(exCmd2, true, Lang.Server["SMSPROXYCONTROL_SEND_TEST_SMS_ERROR_ON_SEND"]);
			}
			catch (Exception ex)
			{
				this.m_HandleError(ex, false, Lang.Server["ERROR_UNKNOWN_EXCEPTION"]); 
			}
		} 

		/// <summary>
		///		Logs in as System and sends the specified command. 
		///	Returns the result. 
		/// </summary>
		/// <param name="cmd">
		///	The command to send
		/// </param>
		/// <returns>
		///	The result of the executed command
		/// </returns>
		private static GenericCmd m_ExecuteCmd(FRCMD cmd)
		{
			// Also here we must also be logged in as SYSTEM
			WelmeRelClientCmd gwClient = new WelmeRelClientCmd(
				WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), 
				WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort()); 

			// Every call opens its own connection as the system user and closes it after the
			// single command.
			gwClient.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD); 
			GenericCmd responseCmd = gwClient.CmdToServer(cmd);

			gwClient.Disconnect(); 

			return responseCmd; 
		}

		protected void ButtonSaveMessageLimit_Click(object sender, EventArgs e)
		{
			List<ValidationError> validationErrors = new List<ValidationError>();
			// Reset errors
			this.m_ResetTestErrorLabels();
			
			try
			{
				// Perform validtion methods
				validationErrors.AddRange(this.m_ValidateMessageLimitForm());
				if (validationErrors.Count == 0)
				{
					SiteSettings settings = new SiteSettings();
					// The settings update and the local cache reset run inside one transaction,
					// which commits only after both have succeeded.
					using (AutoTransaction transaction = new AutoTransaction())
					{
						settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
						string outgoingSMSLimit = "OUTGOING_SMS_LIMIT";
						string alertSubscriberEmail = "LIMIT_ALERT_SUBSCRIBER_EMAIL";

						// An empty field stores null and clears that setting rather than storing
						// zero or an empty string.
						if (String.IsNullOrEmpty(this.txtMessagesAllowed.Value))
						{
							settings.SetValue(outgoingSMSLimit, null);
						}
						else
						{
							// The same text already passed int.TryParse in the validation step, so
							// Parse here is expected to succeed.
							settings.SetValue(outgoingSMSLimit, int.Parse(this.txtMessagesAllowed.Value));
						}
						if (String.IsNullOrEmpty(this.txtAlertEmailAddress.Value))
						{
							settings.SetValue(alertSubscriberEmail, null);
						}
						else
						{
						settings.SetValue(alertSubscriberEmail, this.txtAlertEmailAddress.Value.Trim());
						}
						
						settings.Update();
						SettingsManager.ResetAllCaches();
						transaction.Commit();

						SmsRoutingControl.m_nlog.Info("Saved message limitations.");
						TriggerSuccess("Saved message limitations.");
						// The server cache reset runs after the commit. If it fails, the error is
						// only logged, and the save stays committed and reported as successful.
						try
						{
							WelmeRelClientCmd gwClient = new WelmeRelClientCmd(
								WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(),
								WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
							gwClient.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);
							gwClient.CmdToServer(new Privitix.Nmea.Command.Cache(new SettingsManager(), Privitix.Nmea.Command.ICacheAction.Clear, null));
							gwClient.Disconnect();
						}
						catch (Exception salutation)
						{
							SmsRoutingControl.m_nlog.Error(salutation.GetType().ToString(), salutation);
							SmsRoutingControl.m_nlog.Error("Could not send clear cache command");
						}
					}
				}
			}
			catch (Exception ex)
			{
				/// Inform nLog about this error
				SmsRoutingControl.m_nlog.ErrorException(ex.GetType().ToString(), ex);
				SmsRoutingControl.m_nlog.Error("Error saving message limitations. Message: {0}", ex.Message);
				TriggerError(ex.Message);
			}
		}

		/// <summary>
		///		Get the current values from storage and bind them to the 
		///	user interface. 
		/// </summary>
		private void m_BindMessageLimitControls()
		{
			try
			{

				SpamBlockManager spamBlockManager = new SpamBlockManager(SpamBlockMessageType.Sms);
				spamBlockManager.GetSettings();
				this.txtMessagesAllowed.Value = spamBlockManager.MessageLimit.ToString();

				string emailaddress = spamBlockManager.SubscriberEmail;
				// When no alert address is stored, the default notification subscriber's e-mail
				// address is shown, if such a subscriber exists.
				if (string.IsNullOrEmpty(emailaddress))
				{
					// Try to fetch the default address
					GateUser spamBlockSubscriber = spamBlockManager.GetDefaultNotificationSubscriber();
					if (spamBlockSubscriber != null)
					{
						emailaddress = spamBlockSubscriber.Email;
					}
				}
				// The field can end up empty or null when neither source supplies an address.
				this.txtAlertEmailAddress.Value = emailaddress;
			}
			catch (Exception ex)
			{
				/// Inform nLog about this error
				SmsRoutingControl.m_nlog.ErrorException(ex.GetType().ToString(), ex);
				SmsRoutingControl.m_nlog.Error("Error fetching the message limitations from database. Message: {0}", ex.Message);
				TriggerError(ex.Message);
			}
		}

		/// <summary>
		///		A validation control for the form. 
		/// </summary>
		private IEnumerable<ValidationError> m_ValidateMessageLimitForm()
		{
			/// Check that the number of messages are numeric. 
			int  intMessages = 0;
			// Both fields are optional. An empty value passes validation and is later stored as
			// null.
			if (!String.IsNullOrEmpty(this.txtMessagesAllowed.Value))
			{
				if (!int.TryParse(this.txtMessagesAllowed.Value, out intMessages))
				{
					m_nlog.Warn("Invalid number of messages specified.");
					TriggerError("Please specify a valid number of messages");
					// This is an iterator, so these checks run only when AddRange enumerates it.
					// Each failure also shows a UI error as it is found.
					yield return new ValidationError("Please specify a valid number of messages", Severity.Error);
				}
			}
			/// Validate email address
			if (!String.IsNullOrEmpty(this.txtAlertEmailAddress.Value))
			{
			if (!Privitix.Directory.User.IsValidEmail(this.txtAlertEmailAddress.Value))
			{
				m_nlog.Warn("Invalid email address specified for subscriber.");
				TriggerError("Please specify a valid email address");
				yield return new ValidationError("Please specify a valid email address", Severity.Error);
			}
		}
		}

		/// <summary>
		///	Handle error. This checks wheter an exception was
		///	thrown. It also outputs to UI and to logger. 
		/// </summary>
		/// <param name="ex">
		///	The exception that was thrown. It can be null. 
		/// </param>
		/// <param name="strDisplayMessage">
		///	Message to display in UI. Can be zero or empty. 
		/// </param> 
		private void m_HandleError(Exception ex, bool bShowException, string strDisplayMessage)
		{
			// For example, "Server error" with an exception shown becomes "Server error Error
			// message: <exception message>".
			string strOutputMessage = ""; 
			
			if (strDisplayMessage != null)
			{
				strOutputMessage += strDisplayMessage; 
			}

			if (ex != null)
			{
				// Log the exception
				m_nlog.ErrorException(ex.GetType().ToString(), ex); 
				m_nlog.Error(ex.ToString()); 

				// Check if exception should be output in UI
				if (bShowException)
				{
					strOutputMessage += " Error message: " + ex.Message; 
				}
			}

			// Trim to remove trailing whitespaces
			strOutputMessage = strOutputMessage.Trim(); 

			// Output to user interface
			this.TriggerError(strOutputMessage); 
		}

		/// <summary>
		///	This resets the fields used by test results. Like
		/// error messages etc. 
		/// </summary>
		private void m_ResetTestErrorLabels()
		{
			// The status panel is made visible again, and the phone-number error label is hidden
			// until a new check fails.
			PanelStatus.Visible = true; 
			
			this.LabelTestPhoneNumberError.Visible = false; 
		}

		protected override void DisplayMessage(string strMessage, string strCssClass)
		{
			// All Trigger* messages from this control end up in the single status panel. The CSS
			// class decides how each one looks.
			this.LabelStatus.Text = strMessage;
			this.PanelStatus.CssClass = strCssClass;
			this.PanelStatus.Visible = true;
		}
	}
}
