/*
 * Edits an EmailSelfNotifier much as the email control edits its notifier, but without recipient
 * tags. Instead, an EmailDriver checkbox is stored on the notifier. FromNotifier localizes the
 * mode list, copies subject, message, HTML flag, driver flag and mode into the controls, binds the
 * variable dropdowns, and fills localized defaults for empty text. ToNotifier reads them back and
 * stores a message equal to the default as empty. RefreshControl does nothing, as the class holds
 * no cached data.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NLog;

using Privitix.Directory;
using Privitix.Web.UI;
using Privitix.DAO;
using Privitix.Text;
using Privitix.Web.Application;

using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Email;
using WelmeRel.Presentation;


namespace WelmeRel.WebControls.Notifiers
{
	/// <summary>
	/// User control for handling notifiers.
	/// </summary>
	public class EmailSelfNotifierControl : UserControlBase, INotifierControl, IRefreshableControl
	{
		#region Webcontrols

		protected Label LabelNotifierType;
		protected CheckBox EmailDriver;
		protected Literal LiteralSubjectPreview;
		protected HtmlGenericControl divSubjectContent;
		protected TextBox TextBoxSubject;
		protected DropDownList DropDownListSubjectVariables;
		protected Literal LiteralMessagePreview;
		protected HtmlGenericControl divMessageContent;
		protected TextBox TextBoxMessage;
		protected DropDownList DropDownListSupportedVariables;
		protected CheckBox CheckBoxIsHtml;
		protected DropDownList DropDownListMode;
		protected Label LabelError;

		#endregion

		#region Protected Members
		protected override void Page_Load(object sender, EventArgs e)
		{
			// Resets the error label and rebuilds only the message preview from the posted text,
			// HTML-encoded.
			LabelError.Text = string.Empty;
			LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(TextBoxMessage.Text);
			base.Page_Load(sender, e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Picking a message variable inserts it and then updates the HTML checkbox through
			// testHtml. The subject dropdown only inserts.
			DropDownListSupportedVariables.Attributes.Add("onchange", "(function() { insertVariable('" + DropDownListSupportedVariables.ClientID  + "', '" + TextBoxMessage.ClientID + "'); " 
				+ "$('" + CheckBoxIsHtml.ClientID + "').checked = testHtml('" + TextBoxMessage.ClientID + "');})()"); 
			DropDownListSubjectVariables.Attributes.Add("onchange", "(function() { insertVariable('" + DropDownListSubjectVariables.ClientID  + "', '" + TextBoxSubject.ClientID + "')})()"); 
			
			base.OnPreRender(e);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Present to satisfy IRefreshableControl; its body is empty.
		/// </summary>
		public void RefreshControl()
		{
		}

		/// <summary>
		/// Translates the control to Notifier.
		/// </summary>
		/// <param name="iNotifierID">The notifier id.</param>
		/// <returns></returns>
		public WelmeRel.Online.Notification.Notifier ToNotifier(int iNotifierID)
		{
			EmailSelfNotifier notifier = new EmailSelfNotifier();
			// An ID above zero loads the stored record first, so fields not on this form keep
			// their values.
			if (iNotifierID > 0)
			{
				notifier.LoadByID(iNotifierID);
			}
			// Mono's indentation before the text (tabs after a line break), which a browser posts back, is no part of it.
			TextBoxMessage.Text = TextBoxMessage.Text.TrimStart('\t');
			// A message equal to the localized default is stored as empty, and FromNotifier shows
			// the default again for it.
			notifier.MessageTemplateText = (TextBoxMessage.Text == Lang.Server["NOTIFIER_EMAIL_DEFAULT_MESSAGE"]) ? String.Empty : TextBoxMessage.Text;
			notifier.Name = "Email Self Notifier";
			notifier.Subject = TextBoxSubject.Text;
			notifier.IsContentHtml = CheckBoxIsHtml.Checked;
			notifier.ApplicationID = WebContext.Application.ID;
			// int.Parse throws if the selected mode value is not an integer.
			notifier.Mode = (Notifier.NotificationMode)(int.Parse(DropDownListMode.SelectedValue));
			notifier.EmailDriver = EmailDriver.Checked;  
			// The tags are always cleared, so even a loaded record is saved with none.
			notifier.RecipiantTags.Clear(); 
			
			return notifier;
		}

		/// <summary>
		/// Translates the supplied Notifier to the control.
		/// 
		/// </summary>
		/// <param name="notifier"></param>
		public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
		{
			// Any other type, or null, only logs a warning.
			EmailSelfNotifier emailNotifier = notifier as EmailSelfNotifier;
			if (emailNotifier != null)
			{
				// Override text to be localized
				this.DropDownListMode.Items[0].Text = Lang.Server[this.DropDownListMode.Items[0].Text];
				// The item texts act as resource keys, so at least three items are required.
				this.DropDownListMode.Items[1].Text = Lang.Server[this.DropDownListMode.Items[1].Text];
				this.DropDownListMode.Items[2].Text = Lang.Server[this.DropDownListMode.Items[2].Text];

				TextBoxMessage.Attributes.Add("onkeyup", "$('" + CheckBoxIsHtml.ClientID + "').checked = testHtml('" + TextBoxMessage.ClientID + "')");
				LabelNotifierType.Text = Lang.Server[notifier.NotifierTypeName];
				LiteralSubjectPreview.Text = System.Web.HttpUtility.HtmlEncode(emailNotifier.Subject);
				TextBoxSubject.Text = emailNotifier.Subject;
				LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(emailNotifier.MessageTemplateText);
				TextBoxMessage.Text = emailNotifier.MessageTemplateText;
				CheckBoxIsHtml.Checked = emailNotifier.IsContentHtml;
				EmailDriver.Checked = emailNotifier.EmailDriver; 
				foreach (ListItem li in DropDownListMode.Items)
				{
					// Selects the item whose integer value equals the stored mode.
					li.Selected = (int.Parse(li.Value) == (int)emailNotifier.Mode);
				}

				BindSupportedVariables(templateResolver);
				// The defaults apply only after the stored values are copied in, and only when the
				// copied text is null or empty.
				if (String.IsNullOrEmpty(TextBoxSubject.Text))
				{
					LiteralSubjectPreview.Text = Lang.Server["NOTIFIER_DEFAULT_EMAIL_SUBJECT"];
					TextBoxSubject.Text = Lang.Server["NOTIFIER_DEFAULT_EMAIL_SUBJECT"];
							
				}
				if (String.IsNullOrEmpty(TextBoxMessage.Text))
				{
					TextBoxMessage.Text = Lang.Server["NOTIFIER_EMAIL_DEFAULT_MESSAGE"];
					LiteralMessagePreview.Text = Lang.Server["NOTIFIER_EMAIL_DEFAULT_MESSAGE"]; 
				}
			}
			else
			{
				this.m_nlog.Warn("Notifier {0} was not of expected Email kind", notifier);
			}
		}

		public void BindSupportedVariables(ITemplateResolver templateResolver)
		{
			this.DropDownListSupportedVariables.Items.Clear();
			// The prompt with value "-1" goes into both dropdowns before the sorted entries, so it
			// stays first.
			this.DropDownListSupportedVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_EMAIL_TEMPLATE_VARIABLES"], "-1"));
			this.DropDownListSubjectVariables.Items.Clear();
			this.DropDownListSubjectVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_EMAIL_TEMPLATE_VARIABLES"], "-1"));
			List<ListItem> items = new List<ListItem>();
			foreach (TemplateVariable variable in templateResolver.SupportedVariables)
			{
				string label = Lang.Server[variable.Key];
				// A key returned unchanged counts as untranslated and falls back to
				// GenericComponents.
				if (label == variable.Key)
					label = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
				items.Add(new ListItem(label, ("[" + variable.Key + "]")));
			}
			// Add link to mobile application
			if (WebContext is WebApplicationContext)
			{
				string url = ((WebApplicationContext)WebContext).GetApplicationPath(System.Web.HttpContext.Current, WebApplicationType.Mobile);
				if (url != null)
				{
					string webBaseUrl = url + "/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS]";
					items.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MOBILE_APP_URL"], webBaseUrl));
				}
			}
			// The map entry inserts an HTML anchor labelled with the localized link text.
			items.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"], "<a href=\"http://maps.google.com?q=[POS_LATITUDE],[POS_LONGITUDE]\">" + WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"] + "</a>"));

			items.Sort(delegate(ListItem left, ListItem right) { return String.Compare(left.Text, right.Text, true); });
			items.ForEach(delegate(ListItem _listItem)
			{
				this.DropDownListSupportedVariables.Items.Add(_listItem);
			});
			// The same item objects fill both dropdowns, in the same sorted order.
			items.ForEach(delegate(ListItem _listItem)
			{
				this.DropDownListSubjectVariables.Items.Add(_listItem);
			});
		}
		#endregion

		#region Fields

		Logger m_nlog = LogManager.GetCurrentClassLogger(); 

		#endregion


	}
}
