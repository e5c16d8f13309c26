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
    public partial class SmsNotifierControl : Privitix.Web.UI.UserControlBase, INotifierControl, WelmeRel.Presentation.IRefreshableControl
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

            // The preview is rebuilt from the posted text on every request, so it tracks edits
            // made before a postback; HtmlEncode keeps typed markup from rendering as HTML.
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

            base.OnPreRender(e);
        }        

        /// <summary>
        /// See inherit doc
        /// </summary>
        /// <seealso cref="WelmeRel.Presentation.IRefreshableControl"/>
        public void RefreshControl()
        {
            // Dropping the cache forces the tag list to be read again, so tags added elsewhere
            // since the last request show up; the current checks are read before the rebind clears
            // the list.
            m_sourceTag = null;
            BindSourceTags(GetSelectedTagIDs());
        }

        /// <summary>
        /// Returns the users source tags (cached)
        /// </summary>
        protected List<UserTag> SourceTags
        {
            get
            {
                // The list is cached per control instance, so one request reads the tags at most
                // once unless RefreshControl clears it.
                if (m_sourceTag == null)
                {
                    UserTagReader reader = new UserTagReader();
                    m_sourceTag = new List<UserTag>(reader.GetByApplication(WebContext.Application.ID));
                }

                return m_sourceTag;
            }
        }
        

        /// <summary>
        /// Bind the source tags to the check-box list
        /// </summary>
        /// <param name="lstIncludedUserTagIDs">Tags that should be checked</param>
        public void BindSourceTags(List<int> lstIncludedUserTagIDs)
        {
            // Sort the tags so that checked ones get on top up...
            SourceTags.Sort(delegate(UserTag a, UserTag b)
                {
                    // Checked tags sort before unchecked ones; within each group the order is by
                    // name, ignoring case. A null list would throw here, before the null check
                    // further down is reached.
                    bool a_included = lstIncludedUserTagIDs.Contains(a.ID);
                    bool b_included = lstIncludedUserTagIDs.Contains(b.ID);

                    if(a_included == b_included)
                        return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
                    else if(a_included) 
                        return -1;
                    else
                        return 1;
                   
                }  );

            // Clearing first keeps a rebind from adding the tags a second time.
            CheckBoxListTags.Items.Clear();
            CheckBoxListTags.DataSource = SourceTags;
            CheckBoxListTags.DataTextField = "Name";
            CheckBoxListTags.DataValueField = "ID";
            CheckBoxListTags.DataBind();

            // Selection is set after DataBind because binding rebuilds the items and would lose
            // it. Ids no longer present among the tags are skipped without notice.
            if (lstIncludedUserTagIDs != null)
            {
                foreach (int iTag in lstIncludedUserTagIDs)
                {
                    ListItem item = CheckBoxListTags.Items.FindByValue(iTag.ToString());
                    if (item != null)
                        item.Selected = true;
                }
            }

            // The "no tags" notice shows only when the application has no tags at all.
            PlaceHolderNoTags.Visible = (CheckBoxListTags.Items.Count == 0);
        }

        /// <summary>
        /// Binds the supported variables to the dropdownlist
        /// </summary>
        /// <param name="templateResolver">The template resolver to get the variables from</param>
        public void BindSupportedVariables(ITemplateResolver templateResolver)
        {
            // Add the supported variables...
            DropDownListSupportedVariables.Items.Clear();
            // The "-1" entry is a heading, not a variable, so the insert script has to ignore it;
            // it stays first because it is added before the sorted items.
            DropDownListSupportedVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_SMS_TEMPLATE_VARIABLES"], "-1"));

            // Sort the dropdownlist list...
            List<ListItem> lstItems = new List<ListItem>();

            foreach (Privitix.Text.TemplateVariable variable 
                        in templateResolver.SupportedVariables)
            {
                // Add language specific text...
                string text = Lang.Server[variable.Key];

                // The lookup returns the key itself when no text exists, so an equal result means
                // the GenericComponents texts are tried next.
                if (text == variable.Key)
                {
                    // Get language specific text from GenericComponents then...
                    text = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
                }

                // Add the field...
                lstItems.Add( new ListItem(text,  "[" + variable.Key + "]")   );
            }

            // Add the mobile page link..
            if (WebContext is Privitix.Web.Application.WebApplicationContext)
            {
                // Check the current application...
                string url = ((Privitix.Web.Application.WebApplicationContext)WebContext).GetApplicationPath(
                                System.Web.HttpContext.Current, Privitix.Web.Application.WebApplicationType.Mobile);

                // A null path means there is no mobile application, and the link entry is left
                // out.
                if (url != null)
                {
                    // The bracketed names stay as placeholders in the template and are filled in
                    // when the message is built.
                    url = url + "/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS]";
                    lstItems.Add( new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MOBILE_APP_URL"], url) );
                }
            }

            // Add map link...

            lstItems.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"], "http://maps.google.com?q=[POS_LATITUDE],[POS_LONGITUDE]"));

            // Sort items in alphabetic order and add to dropdownlist...
            lstItems.Sort(delegate(ListItem left, ListItem right) { return string.Compare(left.Text, right.Text, true); });
            // Items are added after sorting, so the heading stays on top and the rest appear by
            // display text.
            lstItems.ForEach(delegate(ListItem _listItem) { DropDownListSupportedVariables.Items.Add(_listItem); });
        }

        /// <summary>
        /// Returns the selected tags in the check-box list
        /// </summary>
        /// <returns>Returns all selected tag ids in the tag check-box list</returns>
        private List<int> GetSelectedTagIDs()
        {
            List<int> lstSelectedTags = new List<int>();

            foreach (ListItem item in CheckBoxListTags.Items)
            {
                if(item.Selected)
                {
                    // Values were bound from tag IDs, so they always parse as int.
                    lstSelectedTags.Add(int.Parse(item.Value));
                }
            }
            return lstSelectedTags;
        }

        /// <summary>
        /// Sets the control properties according to the supplied notifier
        /// </summary>
        /// <param name="notifier">The notifier to read the properties from</param>
        /// <param name="templateResolver">The template resolver to apply</param>
        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {        
            // Any other notifier type leaves the control unfilled and only logs a warning.
            if (notifier is SmsNotifier)
            {
                SmsNotifier t_SmsNotifier = notifier as SmsNotifier;

                // Set the text for all notification modes...

                DropDownListMode.Items[0].Text = Lang.Server[DropDownListMode.Items[0].Text];
                // The mode items hold language keys in their markup; this swaps them for
                // translated text, so the control expects at least three items and a second call
                // would look up already translated text.
                DropDownListMode.Items[1].Text = Lang.Server[DropDownListMode.Items[1].Text];
                DropDownListMode.Items[2].Text = Lang.Server[DropDownListMode.Items[2].Text];

                LabelNotifierType.Text = Lang.Server[t_SmsNotifier.NotifierTypeName];
                LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(t_SmsNotifier.MessageTemplateText);                
                TextBoxMessage.Text = t_SmsNotifier.MessageTemplateText;

                foreach (ListItem item in DropDownListMode.Items)
                    item.Selected = (int.Parse(item.Value) == (int)t_SmsNotifier.Mode);

                // Tags are bound here rather than in Page_Load so that the stored recipients come
                // out checked.
                BindSourceTags(t_SmsNotifier.RecipiantTags);
                BindSupportedVariables(templateResolver);

                // An empty template shows the default text. ToNotifier turns that exact text back
                // into an empty string, so the default is never saved as the template.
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
            SmsNotifier t_Notifier = new SmsNotifier();

            // Load from DB if this is not a new notifier...
            if (iNotifierID > 0)
                t_Notifier.LoadByID(iNotifierID);

            t_Notifier.Name = "Sms Notifier";
            // Recipients are replaced outright rather than merged, so unchecking a tag removes it
            // from the stored notifier.
            t_Notifier.RecipiantTags.Clear();
            t_Notifier.RecipiantTags.AddRange(GetSelectedTagIDs());
            // Mono's indentation before the text (tabs after a line break), which a browser posts back, is no part of it.
            TextBoxMessage.Text = TextBoxMessage.Text.TrimStart('\t');
            // Text equal to the default message is saved as empty, so the notifier keeps following
            // the default text for its language.
            t_Notifier.MessageTemplateText = (TextBoxMessage.Text == Lang.Server["NOTIFIER_SMS_DEFAULT_MESSAGE"]) ? string.Empty : TextBoxMessage.Text;
            t_Notifier.ApplicationID = WebContext.Application.ID;
            // The selected value must parse as int and match a NotificationMode value.
            t_Notifier.Mode = (Notifier.NotificationMode)int.Parse(DropDownListMode.SelectedValue);

            return t_Notifier;
        }     
        
        /// <summary>
        /// Logger for this class
        /// </summary>
        private Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cached tag source
        /// </summary>
        private List<UserTag> m_sourceTag = null;
    }
}
