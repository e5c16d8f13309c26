/*
 * Edits an EmailNotifier. Recipients are chosen from the application's user tags in a checkbox
 * list, and subject and message are typed into boxes fed from variable dropdowns. FromNotifier
 * localizes the mode list, copies the stored notifier into the controls, binds tags and variables,
 * and fills localized defaults for an empty subject or message. ToNotifier reads the controls back
 * and stores a message equal to the default as empty. The tag list is loaded once per control
 * instance into m_listTagSource and reused until RefreshControl clears it, while OnPreRender and
 * Page_Load handle the client wiring and the encoded previews.
 */
namespace WelmeRel.WebControls.Notifiers
{
    #region Using Directives

    using System;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Collections.Generic;
    using NLog;

    using Privitix.Directory;
    using Privitix.Web.UI;
    using Privitix.DAO;
    using Privitix.Text;

    using WelmeRel.Online.Notification;
    using WelmeRel.Online.Notification.Email;
    using WelmeRel.Presentation;
using Privitix.Web.Application;

    #endregion

    /// <summary>
    /// User control for handling notifiers.
    /// </summary>
    public class EmailNotifierControl : UserControlBase, INotifierControl, IRefreshableControl
    {
        #region Webcontrols

        protected Label LabelNotifierType;
        protected HtmlGenericControl divTagContent;
        protected PlaceHolder PlaceHolderNoTags;
        protected CheckBoxList CheckBoxListTags;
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

        #region Constructors
        #endregion

        #region Properties

        protected List<UserTag> SourceTags
        {
            // Loads the tags of the current application on first use and keeps them for the life
            // of this control instance. BindTagCheckBoxList sorts this cached list in place.
            get
            {
                if (m_listTagSource == null)
                {
                    UserTagReader reader = new UserTagReader();
                    m_listTagSource = new List<UserTag>(reader.GetByApplication(WebContext.Application.ID));
                }
                return m_listTagSource;
            }
        }

        #endregion

        #region Protected Members
        protected override void Page_Load(object sender, EventArgs e)
        {
            // Clears any error text carried over from an earlier request.
            LabelError.Text = string.Empty;
            // Both previews are rebuilt from the posted box texts, HTML-encoded so that markup
            // shows as text.
            LiteralSubjectPreview.Text = System.Web.HttpUtility.HtmlEncode(TextBoxSubject.Text);
            LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(TextBoxMessage.Text);
            base.Page_Load(sender, e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Picking a message variable inserts it, then re-runs testHtml on the message and sets
            // the HTML checkbox from the result. The subject dropdown only inserts.
            DropDownListSupportedVariables.Attributes.Add("onchange", "(function() { insertVariable('" + DropDownListSupportedVariables.ClientID  + "', '" + TextBoxMessage.ClientID + "'); " 
                + "$('" + CheckBoxIsHtml.ClientID + "').checked = testHtml('" + TextBoxMessage.ClientID + "');})()"); 
            DropDownListSubjectVariables.Attributes.Add("onchange", "(function() { insertVariable('" + DropDownListSubjectVariables.ClientID  + "', '" + TextBoxSubject.ClientID + "')})()"); 
            
            base.OnPreRender(e);
        }

        #endregion

        #region Methods

        public void RefreshControl()
        {
            // Dropping the cache makes SourceTags reload the tags. The checked IDs are read before
            // the rebind clears the list, so selections survive for tags that still exist.
            this.m_listTagSource = null;
            BindTagCheckBoxList(GetSelectedTagIDs());
        }
        /// <summary>
        /// Translates the control to Notifier.
        /// </summary>
        /// <param name="iNotifierID">The notifier id.</param>
        /// <returns></returns>
        public WelmeRel.Online.Notification.Notifier ToNotifier(int iNotifierID)
        {
            EmailNotifier notifier = new EmailNotifier();
            // An ID above zero loads the stored record first, so fields not on this form keep
            // their stored values.
            if (iNotifierID > 0)
            {
                notifier.LoadByID(iNotifierID);
            }
            // Mono's indentation before the text (tabs after a line break), which a browser posts back, is no part of it.
            TextBoxMessage.Text = TextBoxMessage.Text.TrimStart('\t');
            // A message still equal to the localized default is stored as empty. FromNotifier then
            // shows the default again, so the default text is never saved as content.
            notifier.MessageTemplateText = (TextBoxMessage.Text == Lang.Server["NOTIFIER_EMAIL_DEFAULT_MESSAGE"]) ? String.Empty : TextBoxMessage.Text;
            notifier.Name = "Email Notifier";
            notifier.Subject = TextBoxSubject.Text;
            notifier.IsContentHtml = CheckBoxIsHtml.Checked;
            notifier.ApplicationID = WebContext.Application.ID;
            // The mode dropdown values must be integers matching NotificationMode, because
            // int.Parse throws on anything else.
            notifier.Mode = (Notifier.NotificationMode)(int.Parse(DropDownListMode.SelectedValue));

            // The stored tags are replaced by the checked ones, not merged with them. With nothing
            // checked, the notifier ends up with no recipient tags.
            notifier.RecipiantTags.Clear();
            notifier.RecipiantTags.AddRange(GetSelectedTagIDs()); 
            
            return notifier;
        }

        /// <summary>
        /// Translates the supplied Notifier to the control.
        /// 
        /// </summary>
        /// <param name="notifier"></param>
        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            // Any other type, or null, only logs a warning and leaves the control as it was.
            EmailNotifier emailNotifier = notifier as EmailNotifier;
            if (emailNotifier != null)
            {
                // Override text to be localized
                this.DropDownListMode.Items[0].Text = Lang.Server[this.DropDownListMode.Items[0].Text];
                // Each item's current text is used as the lookup key. The mode list therefore
                // needs at least three items whose markup text is a resource key.
                this.DropDownListMode.Items[1].Text = Lang.Server[this.DropDownListMode.Items[1].Text];
                this.DropDownListMode.Items[2].Text = Lang.Server[this.DropDownListMode.Items[2].Text];

                // Typing in the message re-checks the HTML checkbox through testHtml, the same way
                // picking a variable does.
                TextBoxMessage.Attributes.Add("onkeyup", "$('" + CheckBoxIsHtml.ClientID + "').checked = testHtml('" + TextBoxMessage.ClientID + "')");
                LabelNotifierType.Text = Lang.Server[notifier.NotifierTypeName];
                LiteralSubjectPreview.Text = System.Web.HttpUtility.HtmlEncode(emailNotifier.Subject);
                TextBoxSubject.Text = emailNotifier.Subject;
                LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(emailNotifier.MessageTemplateText);
                TextBoxMessage.Text = emailNotifier.MessageTemplateText;
                CheckBoxIsHtml.Checked = emailNotifier.IsContentHtml;
                foreach (ListItem li in DropDownListMode.Items)
                {
                    // Selects the item whose integer value equals the stored mode. If no item
                    // matches, none is selected by this loop.
                    li.Selected = (int.Parse(li.Value) == (int)emailNotifier.Mode);
                }

                // Binding with the stored tag IDs checks those tags and lists them first.
                BindTagCheckBoxList(emailNotifier.RecipiantTags); 
                BindSupportedVariables(templateResolver);
                // The defaults are filled after the stored values are copied, so an empty subject
                // or message is replaced by the localized default in both box and preview. The
                // default preview is not HTML-encoded.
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

        List<int> GetSelectedTagIDs()
        {
            List<int> result = new List<int>();
            foreach (ListItem ctrl in CheckBoxListTags.Items)
            {
                if (ctrl.Selected)
                {
                    // The values are the tag IDs written by BindTagCheckBoxList as integer
                    // strings, which int.Parse reads back.
                    result.Add(int.Parse(ctrl.Value));
                }               
            }
            return result; 
        }

        public void BindTagCheckBoxList(List<int> selected)
        {
            // Orders checked tags before unchecked ones, and within each group by name ignoring
            // case. For example, Beta checked with Alpha and Gamma unchecked gives Beta, Alpha,
            // Gamma.
            SourceTags.Sort(delegate(UserTag a, UserTag b)
            {
                bool aIsSelected = selected.Contains(a.ID);
                bool bIsSelected = selected.Contains(b.ID);
                if (aIsSelected == bIsSelected)
                {
                    return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
                }
                else if (aIsSelected)
                {
                    return -1;
                }
                return 1;
            });
            // The items are rebuilt from the cache on each call, so the list holds exactly the
            // cached tags.
            CheckBoxListTags.Items.Clear();      
            foreach (UserTag tag in SourceTags)
            {

                ListItem li = new ListItem(tag.Name, tag.ID.ToString());
                li.Selected = selected.Contains(tag.ID);
                CheckBoxListTags.Items.Add(li);
            }

            // The no-tags placeholder shows only when the application has no tags.
            PlaceHolderNoTags.Visible = CheckBoxListTags.Items.Count == 0;
        }

        public void BindSupportedVariables(ITemplateResolver templateResolver)
        {
            this.DropDownListSupportedVariables.Items.Clear();
            // Both dropdowns get the same prompt with value "-1", added before sorting so it stays
            // first in each.
            this.DropDownListSupportedVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_EMAIL_TEMPLATE_VARIABLES"], "-1"));
            this.DropDownListSubjectVariables.Items.Clear();
            this.DropDownListSubjectVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_EMAIL_TEMPLATE_VARIABLES"], "-1"));
            List<ListItem> items = new List<ListItem>();
            foreach (TemplateVariable variable in templateResolver.SupportedVariables)
            {
                string label = Lang.Server[variable.Key];
                // A key that comes back unchanged from the server table is looked up in
                // GenericComponents instead.
                if (label == variable.Key)
                    label = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
                items.Add(new ListItem(label, ("[" + variable.Key + "]")));
            }
            // Add link to mobile application
            if (WebContext is WebApplicationContext)
            {
                // The mobile link is added only for a WebApplicationContext that reports a mobile
                // path.
                string url = ((WebApplicationContext)WebContext).GetApplicationPath(System.Web.HttpContext.Current, WebApplicationType.Mobile);
                if (url != null)
                {
                    string webBaseUrl = url + "/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS]";
                    items.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MOBILE_APP_URL"], webBaseUrl));
                }
            }
            // Here the map entry inserts a full HTML anchor, with the localized label as its link
            // text, rather than a bare URL.
            items.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"], "<a href=\"http://maps.google.com?q=[POS_LATITUDE],[POS_LONGITUDE]\">" + WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"] + "</a>"));

            items.Sort(delegate(ListItem left, ListItem right) { return String.Compare(left.Text, right.Text, true); });
            items.ForEach(delegate(ListItem _listItem)
            {
                this.DropDownListSupportedVariables.Items.Add(_listItem);
            });
            // The same ListItem objects are added to both dropdowns, so both show the same
            // variables in the same order.
            items.ForEach(delegate(ListItem _listItem)
            {
                this.DropDownListSubjectVariables.Items.Add(_listItem);
            });
        }
        #endregion

        #region Fields

        /// <summary>
        /// Null until SourceTags first loads; RefreshControl resets it to null.
        /// </summary>
        List<UserTag> m_listTagSource = null;
        Logger m_nlog = LogManager.GetCurrentClassLogger(); 

        #endregion


    }
}
