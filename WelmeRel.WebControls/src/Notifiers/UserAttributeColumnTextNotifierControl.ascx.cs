/*
 * Edits a notifier that writes text into a user attribute column: a header, plus a start text and
 * an end text that each have an HTML-encoded preview. FromNotifier fills the variable and function
 * drop-downs from the template resolver, then copies the stored texts into the boxes. ToNotifier
 * copies the boxes back onto a notifier, loading it by ID first when the ID is positive. Page_Load
 * refreshes the previews and includes NotifierControls.js once per page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Text;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.UserAttribute;

namespace WelmeRel.WebControls.Notifiers
{
    public partial class UserAttributeColumnTextNotifierControl : Privitix.Web.UI.UserControlBase, INotifierControl
    {
        protected override void Page_Load(object sender, EventArgs e)
        {
            // The include is keyed by name, so several notifier controls on one page emit the
            // script tag only once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("NotifierControls.js"))
            {
                // The script is looked up next to this control. For a control at
                // ~/Notifiers/Text.ascx, GetDirectory gives ~/Notifiers/, and ToAbsolute turns
                // that into a path under the application root, to which the file name is appended.
                string t_Directory = System.Web.VirtualPathUtility.GetDirectory(this.AppRelativeVirtualPath);
                t_Directory = System.Web.VirtualPathUtility.ToAbsolute(t_Directory);
                Page.ClientScript.RegisterClientScriptInclude("NotifierControls.js", t_Directory + "NotifierControls.js");
            }
            
            // The previews are rebuilt on every load from the posted text, so they follow edits
            // after a postback; encoding keeps typed markup from being rendered.
            LiteralStartPreview.Text = HttpUtility.HtmlEncode(TextBoxStart.Text);
            LiteralEndPreview.Text = HttpUtility.HtmlEncode(TextBoxEnd.Text);

            base.Page_Load(sender, e);
        }

        /// <summary>
        /// Stored fields other than Name, Header, StartValue, EndValue and ApplicationID survive
        /// from LoadByID. The texts are saved as typed, without HTML encoding.
        /// </summary>
        public Notifier ToNotifier(int iNotifierID)
        {
            UserAttributeColumnTextNotifier t_Notifier = new UserAttributeColumnTextNotifier();

            // Load from DB if this is not a new notifier...
            if (iNotifierID > 0)
                t_Notifier.LoadByID(iNotifierID);

            t_Notifier.Name = "Text Notifier";
            t_Notifier.Header = TextBoxHeader.Text;
            t_Notifier.StartValue = TextBoxStart.Text;
            t_Notifier.EndValue = TextBoxEnd.Text;
            t_Notifier.ApplicationID = WebContext.Application.ID;

            return t_Notifier;
        }

        public void FromNotifier(Notifier notifier, Privitix.Text.ITemplateResolver templateResolver)
        {
            UserAttributeColumnTextNotifier t_Notifier = notifier as UserAttributeColumnTextNotifier;

            // A notifier of another type, or null, leaves the control untouched and logs nothing.
            if(t_Notifier != null)
            {
                BindSupportedVariables(templateResolver);

                LabelNotifierType.Text = Lang.Server[t_Notifier.NotifierTypeName];
                TextBoxHeader.Text = t_Notifier.Header;
                LiteralStartPreview.Text = HttpUtility.HtmlEncode(t_Notifier.StartValue);
                TextBoxStart.Text = t_Notifier.StartValue;
                LiteralEndPreview.Text = HttpUtility.HtmlEncode(t_Notifier.EndValue);
                TextBoxEnd.Text = t_Notifier.EndValue;
            }
        }

        public void BindSupportedVariables(ITemplateResolver templateResolver)
        {
            DropDownListStartVariables.Items.Clear();
            // The start and end parts get identical lists. The first variable item, with value -1,
            // is a prompt, and each function list begins with "Latest".
            DropDownListStartVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_SMS_TEMPLATE_VARIABLES"], "-1"));
            DropDownListStartFunctions.Items.Clear();
            DropDownListStartFunctions.Items.Add( new ListItem("Latest", "") );

            DropDownListEndVariables.Items.Clear();
            DropDownListEndVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_SMS_TEMPLATE_VARIABLES"], "-1"));
            DropDownListEndFunctions.Items.Clear();
            DropDownListEndFunctions.Items.Add( new ListItem("Latest", "") );


            // Function names are collected across all variables without duplicates and kept in
            // first-seen order; unlike the variables, they are not sorted.
            List<string> lstAddedFunctions = new List<string>();
            List<ListItem> lstItems = new List<ListItem>();

            // Each variable becomes an item whose value is its key in brackets, so key NAME gives
            // [NAME].
            foreach (TemplateVariable variable 
                        in templateResolver.SupportedVariables)
            {
                // Add language specific text...
                string text = Lang.Server[variable.Key];

                // An unchanged key is taken to mean no text was found here, so the
                // GenericComponents resources are tried instead.
                if (text == variable.Key)
                {
                    // Get language specific text from GenericComponents then...
                    text = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
                }

                // Add the field...
                lstItems.Add( new ListItem(text,  "[" + variable.Key + "]")   );


                // Add supported functions on variable...
                IFunctionTemplateResolver ftr = templateResolver as IFunctionTemplateResolver;
                // Only a resolver that also implements IFunctionTemplateResolver adds functions;
                // otherwise the function lists hold just "Latest".
                if (ftr != null)
                {
                    IEnumerable<string> enumFunctions = ftr.GetSupportedFunctionsOnVariable(variable);

                    foreach (string strFunction in enumFunctions)
                    {
                        if (!lstAddedFunctions.Contains(strFunction))
                        {
                            lstAddedFunctions.Add(strFunction);
                        }
                    }
                }
            }

            // Add functions...
            foreach (string strFunction in lstAddedFunctions)
            {
                DropDownListStartFunctions.Items.Add( new ListItem(strFunction, strFunction) );
                DropDownListEndFunctions.Items.Add( new ListItem(strFunction, strFunction) );
            }

            // Add the mobile page link..
            if (WebContext is Privitix.Web.Application.WebApplicationContext)
            {
                // Check the current application...
                string url = ((Privitix.Web.Application.WebApplicationContext)WebContext).GetApplicationPath(
                                System.Web.HttpContext.Current, Privitix.Web.Application.WebApplicationType.Mobile);
              
                if (url != null)
                {
                    // The bracketed names stay in the URL as placeholders, so an application path
                    // /m becomes /m/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS].
                    url = url + "/[MOBILE_ALARM_PAGE]?h=[_TMP_CREDENTIALS]";
                    lstItems.Add( new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MOBILE_APP_URL"], url) );
                }
            }

            // Add map link...
            lstItems.Add(new ListItem(WebContext.Locale.Lang["GenericComponents"].Server["MAP_LINK"], "http://maps.google.com?q=[POS_LATITUDE],[POS_LONGITUDE]"));


            // Sort items in alphabetic order and add to dropdownlist...
            lstItems.Sort(delegate(ListItem left, ListItem right) { return string.Compare(left.Text, right.Text, true); });
            // The sort covers only lstItems, so the -1 prompt added earlier stays first; the same
            // sorted items then go to both the start and end variable lists.
            lstItems.ForEach(delegate(ListItem _listItem) { DropDownListStartVariables.Items.Add(_listItem); });
            lstItems.ForEach(delegate(ListItem _listItem) { DropDownListEndVariables.Items.Add(_listItem); });
        }
    }
}
