/*
 * Edits a report argument notifier: a name and a message template, with a drop-down of template
 * variables that a client script inserts into the message. FromNotifier copies a stored notifier
 * into the text boxes and binds the variables, ToNotifier builds a notifier back from them, and
 * each page load refreshes an HTML-encoded preview of the message.
 */
using WelmeRel.Reporting.v3.Notification;
using System;
using System.Collections.Generic;
using WelmeRel.WebControls.Notifiers;
using WelmeRel.Online.Notification;
using Privitix.Directory;
using System.Web.UI.WebControls;
using Privitix.Text;
using System.Web.UI.HtmlControls;
using Privitix.DAO;
using Privitix.Web.UI;

namespace WelmeRel.Reporting.Web.v3.Notification 
{
    public class ReportArgumentNotifierControl : UserControlBase, INotifierControl
    {
        protected System.Web.UI.WebControls.Label LabelNotifierName;
        protected System.Web.UI.WebControls.TextBox TextBoxName;
        protected System.Web.UI.WebControls.Literal LiteralMessagePreview;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divMessageContent;
        protected System.Web.UI.WebControls.TextBox TextBoxMessage;
        protected System.Web.UI.WebControls.DropDownList DropDownListSupportedVariables;

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            LabelNotifierName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Report argument"];
            // Encoded so markup typed into the template shows as text in the preview.
            LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(TextBoxMessage.Text);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Client IDs are read at prerender, and insertVariable receives both so the browser
            // script can find the drop-down and the message box.
            DropDownListSupportedVariables.Attributes.Add("onchange", "insertVariable('" + DropDownListSupportedVariables.ClientID + "', '" + TextBoxMessage.ClientID + "')");
            base.OnPreRender(e);
        }
        public Notifier ToNotifier(int iNotifierID)
        {
            ReportArgumentNotifier ret = new ReportArgumentNotifier();
            // An ID of zero or less yields a new notifier; otherwise the stored one is loaded and
            // then its argument name, template and application are overwritten with the trimmed
            // form values.
            if (iNotifierID > 0)
                ret.LoadByID(iNotifierID);
            ret.ArgumentName = TextBoxName.Text.Trim();
            ret.Template = TextBoxMessage.Text.Trim();
            ret.ApplicationID = WebContext.Application.ID;
            return ret;
        }
        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            ReportArgumentNotifier pn = notifier as ReportArgumentNotifier;
            // Notifiers of any other type leave the form unchanged, and without a resolver the
            // variable list is not rebound.
            if (pn != null)
            {
                LiteralMessagePreview.Text = System.Web.HttpUtility.HtmlEncode(pn.Template);
                TextBoxMessage.Text = pn.Template;
                TextBoxName.Text = pn.ArgumentName;
                if (templateResolver != null)
                    BindSupportedVariables(templateResolver.SupportedVariables);
            }
        }

        public void BindSupportedVariables(List<TemplateVariable> lstSupportedVariables)
        {
            DropDownListSupportedVariables.Items.Clear();
            // The prompt entry with value -1 is added before sorting, so it stays first.
            DropDownListSupportedVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_CHANNEL_TEMPLATE_VARIABLES"], "-1"));
            List<ListItem> variableList = new List<ListItem>();
            foreach (TemplateVariable tv in lstSupportedVariables)
            {
                string variableDescription = Lang.Server[tv.Key];
                // A lookup that returns the key itself is treated as not found.
                if (variableDescription == tv.Key) // Not found in Reporting so get GenericComponents descriptions
                    variableDescription = Privitix.Directory.Session.CurrentSession.Locale.Lang["GenericComponents"].Server[tv.Key];

                // The option value is the key in brackets, e.g. key Name gives [Name].
                variableList.Add(new ListItem(variableDescription, "[" + tv.Key + "]"));
            }
            // Sort alfabetically
            variableList.Sort(delegate(ListItem left, ListItem right)
            {
                // Case-insensitive comparison on the displayed description, not on the key.
                return string.Compare(left.Text, right.Text, true);
            });
            variableList.ForEach(delegate(ListItem _listItem)
            {
                DropDownListSupportedVariables.Items.Add(_listItem);
            });
        }
    }
}
