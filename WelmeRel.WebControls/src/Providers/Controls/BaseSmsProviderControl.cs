using System;
using System.Linq;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Net;


using System.Data.SqlClient;
using System.IO;


using WelmeRel;
using Privitix.Directory;

using WelmeRel.Online.Net.Providers;
using Privitix.Message;
using System.Threading;

using NLog;
using Privitix.Validation;
using Privitix.Web.UI;

namespace WelmeRel.WebControls.Providers.Controls {
	/// <summary>
	/// Base form for SMS route providers: holds the fields common to every SMS provider and hosts
	/// an optional provider-specific details control in PlaceHolderProviderDetails.
	/// </summary>
	public class BaseSmsProviderControl : UserControlBase, IProviderFormControl<SmsRouteProviderBag>, IValidatable {

		protected static Logger nLogger = LogManager.GetCurrentClassLogger();     


		//Controls
		protected DetailsControlBase ProviderDetailsControl;


		/// <summary>
		/// Add all the visual controls from base Provider form here
		/// </summary>
		#region Visual controls

		//General controls
		protected HiddenField HiddenFieldID;
		protected HiddenField HiddenFieldTypeID;
		protected TextBox TextBoxProviderName;
		protected Label LabelNameError;
		protected TextBox TextBoxBOType;

		protected HtmlGenericControl divListenerURL;
		protected TextBox TextBoxListenerURL;

		//Specific providers controls container
		protected PlaceHolder PlaceHolderProviderDetails;

		//Sms/Email stuff
		protected HtmlGenericControl divSenderID;
		protected TextBox TextBoxSenderID;
		protected Label LabelSenderIDError;		

		//Application tags
		protected HtmlGenericControl DivApplicationTags;
		protected CheckBoxList CheckBoxListApplicationTags;

		//PhoneNumbers
		protected TextBox TextBoxPhoneNumbers;
		protected Label LabelPhoneNumbersError;

		#endregion
	

		protected override void Page_Load(object sender, EventArgs e) {

			// The script include and the tag startup script are registered once per page, so
			// several instances of this control on one page share one include.
			if (!Page.ClientScript.IsClientScriptIncludeRegistered("RouteProviderControls.js")) {
				//get relative path for js file
				string strRelativePath = VirtualPathUtility.GetDirectory(AppRelativeVirtualPath);
				// The script sits one folder above this control's own folder, so the path is
				// resolved relative to the control rather than to the page.
				strRelativePath = VirtualPathUtility.ToAbsolute(strRelativePath + "/../");

				Page.ClientScript.RegisterClientScriptInclude("RouteProviderControls.js", strRelativePath + "RouteProviderControls.js");
				Page.ClientScript.RegisterStartupScript(this.GetType(), "ApplicationTagsPrintScript", "<script type='text/javascript'>setSelectedAppTags('" + this.DivApplicationTags.ClientID + "');</script>");
			}

			//display or not the Sender ID(MSISDN for sms providers)
			divSenderID.Visible = ForceSenderID;
		}



		/// <summary>
		/// Tags are bound before base.OnInit so the check box items exist before postback data is
		/// applied, which keeps the user's selections across postbacks.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			//bind the application tags to the check box list			
			BindApplicationTags();
			
			base.OnInit(e);
		}


		#region implementation of IProviderFormControl

		public virtual void InitControls(int iTypeID, string strTypeName) {

			// Clearing first keeps values from a previously edited provider from leaking into a
			// new form.
			this.ResetForm();

			HiddenFieldTypeID.Value = iTypeID.ToString();			
			this.TextBoxBOType.Text = ParseBOType(strTypeName);

			//only if this control has an details control
			if (ProviderDetailsControl != null)
				ProviderDetailsControl.InitControls(iTypeID, strTypeName);


		}


		public virtual void FromProvider(SmsRouteProviderBag provider) {

			if (provider != null) {
				this.HiddenFieldID.Value = provider.ID.ToString();
				this.HiddenFieldTypeID.Value = provider.TypeID.ToString();
				this.TextBoxProviderName.Text = provider.Name;
				this.TextBoxBOType.Text = provider.BoType;

				this.ProviderEnabled = provider.Enabled;

				if (!String.IsNullOrEmpty(provider.ListenerURL)) {
					divListenerURL.Visible = true;
					this.TextBoxListenerURL.Text = provider.ListenerURL;
				}

				// Shows the stored sender number even when the sender field is hidden for this
				// provider kind.
				this.TextBoxSenderID.Text = provider.MSISDN.ToString();

				List<int> items = new List<int>();

				//select application tags
				if (provider.ApplicationTags != null)
					foreach (int i in provider.ApplicationTags) {
						// Tags stored on the provider but no longer offered in the list are
						// skipped without error.
						ListItem item = this.CheckBoxListApplicationTags.Items.FindByValue(i.ToString());

						if (item != null) {
							//remember indexes
							items.Add(this.CheckBoxListApplicationTags.Items.IndexOf(item));
							item.Selected = true;
						}
					}

				if (provider.PhoneNumbers != null)
					this.TextBoxPhoneNumbers.Text = string.Join(Environment.NewLine, provider.PhoneNumbers);

				//only if this control has an details control
				if (ProviderDetailsControl != null)
					ProviderDetailsControl.FromProvider(provider);
			}


		}

		#endregion

		protected void BindApplicationTags() {

			this.CheckBoxListApplicationTags.Items.Clear();
			foreach (KeyValuePair<int, string> pair in ApplicationTags) {
				this.CheckBoxListApplicationTags.Items.Add(new ListItem(pair.Value, pair.Key.ToString()));
			}
		}


		/// <summary>
		/// Get the list of 'ApplicationName/DisplayName' applications
		/// </summary>
		protected List<KeyValuePair<int, string>> ApplicationTags {
			get {
				// The tag list is cached in ViewState under a key built from the control ID, so
				// the directory is queried only on the first load of each control instance.
				List<KeyValuePair<int, string>> lstApplicationTagsPair = this.ViewState[this.ID + "_application_tags"] as List<KeyValuePair<int, string>>;

				if (lstApplicationTagsPair == null) {

					lstApplicationTagsPair = new List<KeyValuePair<int, string>>();

					ApplicationReader appReader = new ApplicationReader();

					List<Privitix.Directory.ApplicationBag> lstInExApp = new List<ApplicationBag>(appReader.GetByBOType("WelmeRel.SiteAdminApplication.SiteAdminApplication"));

					// When no site admin application is found, an empty list is cached and the
					// check box list stays empty.
					if (lstInExApp.Count > 0) {
						Privitix.Directory.ApplicationBag AppBag = lstInExApp[0];
						Privitix.Directory.ApplicationTagManager tagsMgr = new Privitix.Directory.ApplicationTagManager();

						foreach (Privitix.Directory.ApplicationTag appTag in tagsMgr.GetApplicationTags(AppBag.ID))
							lstApplicationTagsPair.Add(new KeyValuePair<int, string>(appTag.ID, appTag.Name));
					}

					this.ViewState[this.ID + "_application_tags"] = lstApplicationTagsPair;
				}

				return lstApplicationTagsPair;
			}
		}


		/// <summary>
		/// Get the selected application tags
		/// </summary>
		/// <returns></returns>
		protected int[] GetSelectedApplicationTags() {
			
			List<int> result = new List<int>();

			foreach (ListItem item in CheckBoxListApplicationTags.Items) {
				if (item.Selected)
					result.Add(int.Parse(item.Value));
			}

			return result.ToArray();
		}

		/// <summary>
		/// Numbers may be separated by line breaks, semicolons or commas; empty pieces are dropped,
		/// so "+1;;+2\r\n" yields two entries. Entries are not trimmed, so " +3" keeps its leading
		/// space.
		/// </summary>
		protected string[] GetPhoneNumbers() {
			
			// Mono renders the box's text after a line break and the writer's indentation (tabs), and
			// a browser posts the indentation back; it is no part of a number.
			string strPhoneNumbers = this.TextBoxPhoneNumbers.Text.TrimStart('\t');
			List<string> lstPhoneNumber = new List<string>();

			if (!string.IsNullOrEmpty(strPhoneNumbers))
				lstPhoneNumber.AddRange(strPhoneNumbers.Split(new string[] { "\n", "\r", ";", "," }, StringSplitOptions.RemoveEmptyEntries));
			
			return lstPhoneNumber.ToArray();
			
		}
		

		/// <summary>
		/// Get or sets the forced senderID (set to false for Email providers, set to true for SMS or Block providers)
		/// </summary>
		protected bool ForceSenderID { get; set; }

		/// <summary>
		/// Set whether to force the sender ID
		/// </summary>
		/// <param name="bForce"></param>
		public void SetForceSenderID(bool bForce) {
			ForceSenderID = bForce;
		}

		/// <summary>
		/// Get or set whether the provider is enabled or not.
		/// </summary>
		public bool ProviderEnabled {
			
			get {
				object enabledObj = ViewState["ProviderEnabled"];
				if (enabledObj != null)
					return (bool)enabledObj;
				else
					return false;
			}

			set {
				// ViewState.Add replaces an existing value, so repeated sets keep only the latest.
				ViewState.Add("ProviderEnabled", value);
			}
		}



		#region Implementation of IProviderFormControl

		/// <summary>
		/// Reset form. Must be overrided in base class.
		/// </summary>
		public virtual void ResetForm() {

			this.ResetErrorLabels();

			this.HiddenFieldID.Value = string.Empty;
			this.HiddenFieldTypeID.Value = string.Empty;
			this.TextBoxProviderName.Text = string.Empty;
			this.TextBoxBOType.Text = string.Empty;

			this.TextBoxSenderID.Text = string.Empty;

			this.TextBoxPhoneNumbers.Text = string.Empty;

			//deselect all application tags
			foreach (ListItem item in CheckBoxListApplicationTags.Items)
				item.Selected = false;

			//only if this control has an details control
			if (ProviderDetailsControl != null)
				ProviderDetailsControl.ResetForm();
		}


		protected virtual void ResetErrorLabels() {
			this.LabelNameError.Text = string.Empty;
			this.LabelSenderIDError.Text = string.Empty;
			this.LabelPhoneNumbersError.Text = string.Empty;
		}

		/// <summary>
		/// Validate form. Must be overrided in base class.
		/// </summary>
		/// <returns></returns>
		[CustomValidation]
		public virtual IEnumerable<ValidationError> Validate() {

			// Validation clears all labels first; each failing check then overwrites its label, so
			// only the last error per field stays visible while every error is still yielded.
			this.ResetErrorLabels();

			#region Validate

			if (String.IsNullOrEmpty(this.TextBoxProviderName.Text.Trim())) {
				nLogger.Warn("No name specified for message provider");
				this.LabelNameError.Text = "You must enter a name";
				yield return new ValidationError("You must enter a name", Severity.Error);
			}

			if (this.TextBoxProviderName.Text != null && this.TextBoxProviderName.Text.Trim().Length > 64)
			{
				nLogger.Warn("Name is more than 64 characters for message provider");
				this.LabelNameError.Text = "Please enter a maximum of 64 characters for name";
				yield return new ValidationError("Please enter a maximum of 64 characters for name", Severity.Error);
			}

			string[] phoneNumbers = GetPhoneNumbers();
			foreach (string phoneNumber in phoneNumbers)
			{
				// A number that starts with a space fails this check, because the split does not
				// trim.
				if (!phoneNumber.StartsWith("+", StringComparison.InvariantCultureIgnoreCase))
				{
					nLogger.Warn("Phone numbers should start with '+' for message provider");
					this.LabelPhoneNumbersError.Text = "Phone number (" + HttpUtility.HtmlEncode(phoneNumber) + ") should start with '+'. Please check format.";
					yield return new ValidationError("Phone number (" + phoneNumber + ") should start with '+'. Please check format", Severity.Error);
				}
			}
			
			if (ProviderDetailsControl != null) {
				foreach (ValidationError error in ProviderDetailsControl.Validate())
					yield return error;
			}


			// Sender checks run only when the sender field is shown; an empty sender fails both
			// the required check and the parse check, so two errors are yielded.
			if (this.ForceSenderID) {
				if (String.IsNullOrEmpty(this.TextBoxSenderID.Text.Trim())) {
					nLogger.Warn("No sender ID specified for message provider");
					this.LabelSenderIDError.Text = "You must enter a sender ID";
					yield return new ValidationError("You must enter a sender ID", Severity.Error);
				}

				MSISDN? senderID;
				if(!MSISDN.TryParse(this.TextBoxSenderID.Text.Trim(), out senderID))
				{
					nLogger.Warn("Not a valid sender ID specified for message provider");
					this.LabelSenderIDError.Text = "You must enter a valid phone number for sender ID";
					yield return new ValidationError("You must enter a valid phone number for sender ID", Severity.Error);
				}

				// Example: a 51-character sender gives this error even if it parses.
				if (this.TextBoxSenderID.Text != null && this.TextBoxSenderID.Text.Trim().Length > 50)
				{
					nLogger.Warn("Sender ID is more than 50 characters for message provider");
					this.LabelSenderIDError.Text = "Please enter a maximum of 50 characters for sender ID";
					yield return new ValidationError("Please enter a maximum of 50 characters for sender ID", Severity.Error);
				}
			}

			#endregion

		}



		#endregion

		/// <summary>
		/// Parse BOType(mostly DLL name) and return Type Name
		/// </summary>
		/// <param name="strBOType"></param>
		/// <returns></returns>
		protected string ParseBOType(string strBOType) {

			// Null input returns an empty string; "A.B.SmsProvider" returns "SmsProvider", and a
			// name without dots comes back unchanged.
			string strTypeName = "";

			if (strBOType != null) {
				string[] parts;

				//split the type by '.'
				parts = strBOType.Split(new char[] { '.' });
				if (parts.Length > 0)
					//load only the name not the namespace
					strTypeName = parts[parts.Length - 1];
			}

			return strTypeName;
		}




		/// <summary>
		/// Replaces any details control already in the placeholder, so only one details form is
		/// hosted at a time.
		/// </summary>
		public void LoadDetailsControl(DetailsControlBase ctrlProviderDetails) {

			PlaceHolderProviderDetails.Controls.Clear();

			this.ProviderDetailsControl = ctrlProviderDetails;

			PlaceHolderProviderDetails.Controls.Add(ProviderDetailsControl);

		}

		/// <summary>
		/// Create an "SmsRouteProviderBag" object from the user input
		/// </summary>
		/// <returns></returns>
		public virtual SmsRouteProviderBag ToProvider() {

			SmsRouteProviderBag pBagEmailBag = null;

			//validate the input
			Validator v = new Validator();
			// ToProvider returns null whenever validation yields any error, so callers must check
			// for null.
			List<ValidationError> lstError = new List<ValidationError>(v.Validate(this));
			
			//if no error create a provider object
			if (lstError.Count == 0) {

				//get the corresponding label
				int iProviderTypeID = int.Parse(HiddenFieldTypeID.Value);

				string strProviderName = TextBoxProviderName.Text.Trim();

				int[] arrApplicationTags = GetSelectedApplicationTags();

				string[] arrPhoneNumbers = GetPhoneNumbers();

				//This control will contains the common properties
				MSISDN senderID = MSISDN.Empty;				
				// Parse is reached only after validation accepted the same trimmed text through
				// TryParse.
				if(ForceSenderID)
					senderID = MSISDN.Parse(TextBoxSenderID.Text.Trim());

				

				SmsRouteProviderBag providerBag;

				// Provider-specific values such as Url, credentials and timeout come from the
				// details control; without one they keep the defaults of a new
				// SmsRouteProviderBag.
				if (ProviderDetailsControl != null) {
					providerBag = ProviderDetailsControl.ToProvider();
				} else {
					providerBag = new SmsRouteProviderBag();
				}


				//if we are editting the provider, return a provider bag containing the provider ID, else create a new provider
				if (!String.IsNullOrEmpty(HiddenFieldID.Value)) {
					//update the provider
					int iProviderID = int.Parse(HiddenFieldID.Value);
					// An ID of zero or less leaves the result null even though validation passed.
					if (iProviderID > 0) {
						// An empty password is passed as null on edit, while a new provider keeps
						// the value as given.
						string pwd = String.IsNullOrEmpty(providerBag.Password) == true ? null : providerBag.Password;

						// Editing passes int.MinValue as execution order instead of a computed
						// position; a new provider is appended after the current highest order,
						// and is always enabled.
						pBagEmailBag = new SmsRouteProviderBag(new ProviderBag(iProviderID, null, strProviderName, ProviderEnabled, iProviderTypeID, providerBag.Created, providerBag.Url, providerBag.Username, pwd, providerBag.CallInterval,
							 providerBag.CustomLong, providerBag.CustomString, providerBag.Timeout, providerBag.RouteLabel, providerBag.DefaultProvider, providerBag.IsStarted),
							 int.MinValue, arrApplicationTags, arrPhoneNumbers, senderID);
					}

				} else {

					//new provider
					pBagEmailBag = new SmsRouteProviderBag(new ProviderBag(0, null, strProviderName, true, iProviderTypeID, providerBag.Created, providerBag.Url, providerBag.Username, providerBag.Password, providerBag.CallInterval,
							   providerBag.CustomLong, providerBag.CustomString, providerBag.Timeout, providerBag.RouteLabel, providerBag.DefaultProvider, providerBag.IsStarted),
							   new ProviderBagReader().GetProviderMaxExecOrder() + 1, arrApplicationTags, arrPhoneNumbers, senderID);

				}
			}

			return pBagEmailBag;

		}
	}
}
