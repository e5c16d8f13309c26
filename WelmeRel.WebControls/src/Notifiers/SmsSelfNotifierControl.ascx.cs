using System;
using System.Web.UI.WebControls;
using WelmeRel.Online;
using Privitix.Text;
using System.Collections.Generic;
using WelmeRel.Online.Notification.Sms;
using WelmeRel.Online.Notification;
using Privitix.Directory;
using NLog;

namespace WelmeRel.WebControls.Notifiers
{
    /// <summary>
    /// Notifier control for Sms Notifiers
    /// </summary>
    public partial class SmsSelfNotifierControl : Privitix.Web.UI.UserControlBase, INotifierControl, WelmeRel.Presentation.IRefreshableControl
    {
        /// <summary>
        /// Event fired on Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Page_Load(object sender, EventArgs e)
        {
            // Add message preview...
            LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(TextBoxMessage.Text);

            // The preview is rebuilt from the posted text on every request; HtmlEncode keeps typed
            // markup from rendering as HTML.
            base.Page_Load(sender, e);
        }

        /// <summary>
        /// Event fired on OnPreRender
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Add script to insert the selected variable in the Message field content...
            DropDownListSupportedVariables.Attributes.Add("onchange", "insertVariable('" + DropDownListSupportedVariables.ClientID + "', '" + TextBoxMessage.ClientID + "')");

            // The script gets the rendered client IDs, which are final only at this stage.
            base.OnPreRender(e);
        }        

        /// <summary>
        /// See inherit doc
        /// </summary>
        /// <seealso cref="WelmeRel.Presentation.IRefreshableControl"/>
        public void RefreshControl()
        {
            
        }

        /// <summary>
        /// Binds the supported variables to the dropdownlist
        /// </summary>
        /// <param name="templateResolver">The template resolver to get the variables from</param>
        public void BindSupportedVariables(ITemplateResolver templateResolver)
        {
            // Add the supported variables...
            DropDownListSupportedVariables.Items.Clear();
            // The "-1" entry is a heading that the insert script must skip; it stays first because
            // it is added before the sorted items.
            DropDownListSupportedVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_SMS_TEMPLATE_VARIABLES"], "-1"));

            // Sort the dropdownlist list...
            List<ListItem> lstItems = new List<ListItem>();

            foreach (Privitix.Text.TemplateVariable variable
                        in templateResolver.SupportedVariables)
            {
                // Add language specific text...
                string text = Lang.Server[variable.Key];

                // The lookup returns the key itself when no text exists, so the GenericComponents
                // texts are tried next.
                if (text == variable.Key)
                {
                    // Get language specific text from GenericComponents then...
                    text = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
                }

                // Add the field...
                lstItems.Add(new ListItem(text, "[" + variable.Key + "]"));
            }

            // Add the mobile page link..
            if (WebContext is Privitix.Web.Application.WebApplicationContext)
            {
                // Check the current application...
                string url = ((Privitix.Web.Application.WebApplicationContext)WebContext).GetApplicationPath(
                                System.Web.HttpContext.Current, Privitix.Web.Application.WebApplicationType.Mobile);

                // A null path means there is no mobile application, and the link is left out.
                if (url != null)
                {
                    url = url + "/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS]";
                    lstItems.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MOBILE_APP_URL"], url));
                }
            }

            // Add map link...

            lstItems.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"], "http://maps.google.com?q=[POS_LATITUDE],[POS_LONGITUDE]"));

            // Sort items in alphabetic order and add to dropdownlist...
            lstItems.Sort(delegate(ListItem left, ListItem right) { return string.Compare(left.Text, right.Text, true); });
            lstItems.ForEach(delegate(ListItem _listItem) { DropDownListSupportedVariables.Items.Add(_listItem); });
        }
        
        /// <summary>
        /// Sets the control properties according to the supplied notifier
        /// </summary>
        /// <param name="notifier">The notifier to read the properties from</param>
        /// <param name="templateResolver">The template resolver to apply</param>
        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {        
            if (notifier is SmsSelfNotifier)
            {
                SmsSelfNotifier t_SmsSelfNotifier = notifier as SmsSelfNotifier;

                // Set the text for all notification modes...

                DropDownListMode.Items[0].Text = Lang.Server[DropDownListMode.Items[0].Text];
                // The mode items hold language keys in their markup and need at least three
                // entries; a second call would look up already translated text.
                DropDownListMode.Items[1].Text = Lang.Server[DropDownListMode.Items[1].Text];
                DropDownListMode.Items[2].Text = Lang.Server[DropDownListMode.Items[2].Text];

                LabelNotifierType.Text = Lang.Server[t_SmsSelfNotifier.NotifierTypeName];
                LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(t_SmsSelfNotifier.MessageTemplateText);                
                TextBoxMessage.Text = t_SmsSelfNotifier.MessageTemplateText;

                // The checkbox value is the only setting this control adds beyond the plain
                // message form; the notifier is sent to the device, so there are no recipient
                // tags.
                SmsDriver.Checked = t_SmsSelfNotifier.SmsDriver;
                
                foreach (ListItem item in DropDownListMode.Items)
                    item.Selected = (int.Parse(item.Value) == (int)t_SmsSelfNotifier.Mode);

                BindSupportedVariables(templateResolver);

                // An empty template shows the default text, which ToNotifier turns back into empty
                // so the default itself is never saved.
                if (string.IsNullOrEmpty(TextBoxMessage.Text))
                {
                    TextBoxMessage.Text = Lang.Server["NOTIFIER_SMS_DEFAULT_MESSAGE"];
                    LiteralMessagePreview.Text = Lang.Server["NOTIFIER_SMS_DEFAULT_MESSAGE"];
                }
            }
            else
                m_nlog.Warn("Notifier {0} was not of expected Sms kind", notifier);
        }

        /// <summary>
        /// Creates a notifier from the property values of the displayed control
        /// </summary>
        /// <param name="iNotifierID">The id of the notifier to load, or 0 for a new notifier</param>
        /// <returns>The modified notifier object</returns>
        public Notifier ToNotifier(int iNotifierID)
        {
            SmsSelfNotifier t_Notifier = new SmsSelfNotifier();

            // Load from DB if this is not a new notifier...
            if (iNotifierID > 0)
                t_Notifier.LoadByID(iNotifierID);

            t_Notifier.Name = "Sms Self";
            // Mono's indentation before the text (tabs after a line break), which a browser posts back, is no part of it.
            TextBoxMessage.Text = TextBoxMessage.Text.TrimStart('\t');
            // Text equal to the default message is saved as empty, so the per-language default
            // keeps applying.
            t_Notifier.MessageTemplateText = (TextBoxMessage.Text == Lang.Server["NOTIFIER_SMS_DEFAULT_MESSAGE"]) ? string.Empty : TextBoxMessage.Text;
            t_Notifier.SmsDriver = SmsDriver.Checked;
            t_Notifier.ApplicationID = WebContext.Application.ID;
            t_Notifier.Mode = (Notifier.NotificationMode)int.Parse(DropDownListMode.SelectedValue);

            return t_Notifier;
        }

        /// <summary>
        /// Logger for this class
        /// </summary>
        private Logger m_nlog = LogManager.GetCurrentClassLogger();        
    }
}
