/*
 * Edits an ArgumentNotifier through a user control. FromNotifier fills the name and start-value
 * boxes from a stored notifier and builds the variable list, and ToNotifier reads the boxes back
 * into a notifier. Page_Load registers the shared client script once per page and refreshes the
 * encoded preview from the posted text. OnPreRender wires the variable dropdown so that choosing
 * an entry calls insertVariable with the start box as its target. BindSupportedVariables must fill
 * the dropdown before it is shown, and FromNotifier calls it for the caller.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;
using Privitix.Text;
using Privitix.Directory;
using Privitix.DAO;

using WelmeRel.Online.Notification.Argument;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Email;
using Privitix.Web.Application;
using WelmeRel.Presentation;


namespace WelmeRel.WebControls.Notifiers
{
	/// <summary>
	/// User control for editing argument notifiers.
	/// </summary>
	public class ArgumentNotifierControl : UserControlBase, INotifierControl
	{
        #region Webcontrols

        protected Label LabelNotifierType;
        protected TextBox TextBoxName;
        protected Literal LiteralStartPreview;
        protected HtmlGenericControl divStartContent;
        protected TextBox TextBoxStart;
        protected DropDownList DropDownListStartVariables;

        #endregion

        #region Event Handlers

        protected override void Page_Load(object sender, EventArgs e)
        {
            // The include is keyed by name, so several notifier controls on one page register the
            // script only once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("NotifierControls.js"))
            {
                // The script path comes from this control's own folder, so the script file must
                // sit beside the .ascx. For example, a control at ~/Notifiers/x.ascx gives
                // ~/Notifiers/, which is then made absolute under the site's virtual root.
                string iwcDir = System.Web.VirtualPathUtility.GetDirectory(AppRelativeVirtualPath);
                iwcDir = System.Web.VirtualPathUtility.ToAbsolute(iwcDir);
                Page.ClientScript.RegisterClientScriptInclude("NotifierControls.js", iwcDir + "NotifierControls.js");
            }
            // The preview shows the posted start text HTML-encoded, so any markup the user typed
            // appears as literal text.
            LiteralStartPreview.Text = System.Web.HttpUtility.HtmlEncode(TextBoxStart.Text);
            base.Page_Load(sender, e);

        }

        protected override void OnPreRender(EventArgs e)
        {
            // This is wired at PreRender, after any binding done earlier in the request. It passes
            // both client IDs so the client-side insertVariable knows which dropdown to read and
            // which box to write into.
            DropDownListStartVariables.Attributes.Add("onchange", "insertVariable('" + DropDownListStartVariables.ClientID + "', '" + TextBoxStart.ClientID + "')");
            base.OnPreRender(e);
        }



		#endregion

		#region Public Methods

        /// <summary>
        /// Translates the control to Notifier.
        /// </summary>
        /// <param name="iNotifierID">The notifier id.</param>
        public WelmeRel.Online.Notification.Notifier ToNotifier(int iNotifierID)
        {
            ArgumentNotifier notifier = new ArgumentNotifier();
            // An ID above zero loads the stored record first, so its other fields keep their
            // values. Zero or less yields a new notifier.
            if (iNotifierID > 0)
            {
                notifier.LoadByID(iNotifierID);
            }
            // Both values are trimmed, and nothing else is normalised here.
            notifier.ArgumentName = TextBoxName.Text.Trim();
            notifier.StartValue = TextBoxStart.Text.Trim();
            notifier.ApplicationID = WebContext.Application.ID;
            return notifier;
        }

        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            // Any other notifier type, or null, leaves the control untouched.
            ArgumentNotifier argumentNotifier = notifier as ArgumentNotifier;
            if (argumentNotifier != null)
            {
                // The variables are bound first, so the dropdown is filled whenever a notifier is
                // shown.
                BindSupportedVariables(templateResolver);
                LabelNotifierType.Text = Lang.Server[notifier.NotifierTypeName];
                TextBoxName.Text = argumentNotifier.ArgumentName;
                LiteralStartPreview.Text = System.Web.HttpUtility.HtmlEncode(argumentNotifier.StartValue);
                TextBoxStart.Text = argumentNotifier.StartValue;
            }
        }


        public void BindSupportedVariables(ITemplateResolver templateResolver)
        {
            DropDownListStartVariables.Items.Clear();
            // The prompt item with value "-1" is added before the sorted list, so it stays first.
            DropDownListStartVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_SMS_TEMPLATE_VARIABLES"], "-1"));
            List<ListItem> items = new List<ListItem>();
            foreach (TemplateVariable variable in templateResolver.SupportedVariables)
            {
                string label = Lang.Server[variable.Key];
                // When the server table gives the key back unchanged, the key counts as
                // untranslated and the GenericComponents table is tried instead.
                if (label == variable.Key)
                    label = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
                // The value is the key in brackets, so key NAME gives the entry value [NAME].
                items.Add(new ListItem(label, ("[" + variable.Key + "]")));
            }
            // Add link to mobile application
            if (WebContext is WebApplicationContext)
            {
                // The mobile link is offered only when the context is a WebApplicationContext and
                // a mobile path exists. The bracketed parts of its value are placeholders, like
                // the variables.
                string url = ((WebApplicationContext)WebContext).GetApplicationPath(System.Web.HttpContext.Current, WebApplicationType.Mobile);
                if (url != null)
                {
                    string webBaseUrl = url + "/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS]";
                    items.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MOBILE_APP_URL"], webBaseUrl));
                }
            }
            // Here the map entry's value is a bare URL with latitude and longitude placeholders,
            // not an HTML anchor.
            items.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"], "http://maps.google.com?q=[POS_LATITUDE],[POS_LONGITUDE]"));

            // Entries are sorted case-insensitively by their shown label, so the order follows the
            // current language.
            items.Sort(delegate(ListItem left, ListItem right) { return String.Compare(left.Text, right.Text, true); });
            items.ForEach(delegate(ListItem _listItem)
            {
                DropDownListStartVariables.Items.Add(_listItem);
            });
        }

        #endregion
    }
}
