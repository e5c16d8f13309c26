/*
 * Drives a form for creating or editing an email route provider: FromProvider copies an
 * EmailRouteProviderBag into text boxes, hidden fields and an application-tag checkbox list, and
 * ToProvider validates the form and builds a new bag from it. A pluggable details control, set
 * through LoadDetailsControl, supplies the remaining fields; InitControls, FromProvider,
 * ResetForm, Validate and ToProvider forward to it whenever it is set. The application tags are
 * fetched once, cached in ViewState and bound to the checkbox list during OnInit.
 * LoadDetailsControl must run before FromProvider or ToProvider for the details fields to be
 * filled or read.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;
using Privitix.Web.UI;
using Privitix.Validation;
using Privitix.Directory;

namespace WelmeRel.WebControls.Providers.Controls
{
    public class BaseEmailProviderControl : UserControlBase, IProviderFormControl<EmailRouteProviderBag>, IValidatable
    {
        /// <summary>
        /// One logger shared by every instance; the warnings in Validate are its only use here.
        /// </summary>
        protected static NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until LoadDetailsControl runs, so each forwarding call checks it first.
        /// </summary>
        protected EmailDetailsControlBase ProviderDetailsControl;
        /// <summary>
        /// Empty means a new provider, and a positive number means an existing one; ToProvider
        /// branches on this.
        /// </summary>
        protected HiddenField HiddenFieldID;
        /// <summary>
        /// ToProvider reads this with int.Parse, so InitControls or FromProvider must have stored
        /// an integer here first.
        /// </summary>
        protected HiddenField HiddenFieldTypeID;
        protected TextBox TextBoxProviderName;
        protected Label LabelNameError;
        protected TextBox TextBoxBOType;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolderProviderDetails;
        
        protected System.Web.UI.HtmlControls.HtmlGenericControl DivApplicationTags;
        protected CheckBoxList CheckBoxListApplicationTags;
        protected TextBox TextBoxEmailAddressPatterns;
        protected Label LabelEmailAddressPatternsError;

        protected override void Page_Load(object sender, EventArgs e)
        {
            // The include key is checked so that the script and its startup call are registered
            // only once per page, even when several of these controls are on it.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("RouteProviderControls.js"))
            {
                // The script is looked for in the folder one level above the folder that holds
                // this control's markup.
                string strPath = System.Web.VirtualPathUtility.GetDirectory(this.AppRelativeVirtualPath);
                strPath = System.Web.VirtualPathUtility.ToAbsolute(strPath + "/../");

                Page.ClientScript.RegisterClientScriptInclude("RouteProviderControls.js", strPath+"RouteProviderControls.js");
                Page.ClientScript.RegisterStartupScript(this.GetType(), "ApplicationTagsPrintScript", "<script type='text/javascript'>setSelectedAppTags('" + this.DivApplicationTags.ClientID + "');</script>");
            }            
        }
        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Binding in OnInit means the checkbox list already has its items when posted
            // selections are applied to them on a postback.
            BindApplicationTags();
        }

        /// <summary>
        /// Sets up a blank form for a new provider of the given type; the type box shows only the
        /// last dotted segment of the type name.
        /// </summary>
        public virtual void InitControls(int iTypeID, string strTypeName)
        {
            ResetForm();
            HiddenFieldTypeID.Value = iTypeID.ToString();
            TextBoxBOType.Text = ParseBOType(strTypeName);
            if (ProviderDetailsControl != null)
            {
                ProviderDetailsControl.InitControls(iTypeID, strTypeName);
            }
        }

        public virtual void FromProvider(EmailRouteProviderBag provider)
        {
            // A null provider leaves the form exactly as it was.
            if (provider != null)
            {
                HiddenFieldID.Value = provider.ID.ToString();
                HiddenFieldTypeID.Value = provider.TypeID.ToString();
                TextBoxProviderName.Text = provider.Name;
                TextBoxBOType.Text = provider.BoType;
                ProviderEnabled = provider.Enabled;

                // Previous text and selections are cleared first, so values from an earlier
                // provider cannot carry over.
                TextBoxEmailAddressPatterns.Text = string.Empty;
                foreach (ListItem li in CheckBoxListApplicationTags.Items)
                {
                    li.Selected = false;
                }

                List<int> lSelectedAppTags = new List<int>();
                if (provider.ApplicationTags != null)
                {
                    foreach (int iAppTag in provider.ApplicationTags)
                    {                        
                        // Items are matched on the tag id as a string; a tag with no matching item
                        // is skipped without error.
                        ListItem item = CheckBoxListApplicationTags.Items.FindByValue(iAppTag.ToString());
                        if (item != null)
                        {
                            lSelectedAppTags.Add(CheckBoxListApplicationTags.Items.IndexOf(item));
                            item.Selected = true;
                        }
                    }
                }

                if (provider.EmailAddressPatterns != null)
                {
                    // Patterns are joined with new lines, which GetEmailAddressPatterns splits on
                    // again when the form is read back.
                    TextBoxEmailAddressPatterns.Text = string.Join(System.Environment.NewLine, provider.EmailAddressPatterns);
                }

                if (ProviderDetailsControl != null)
                {
                    ProviderDetailsControl.FromProvider(provider);                    
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch each time, with the tag name as the text and its id as
        /// the value.
        /// </summary>
        protected void BindApplicationTags()
        {
            CheckBoxListApplicationTags.Items.Clear();
            foreach (KeyValuePair<int, string> kvp in ApplicationTags)
            {                
                CheckBoxListApplicationTags.Items.Add(new ListItem(kvp.Value, kvp.Key.ToString()));            
            }
        }

        protected List<KeyValuePair<int, string>> ApplicationTags
        {
            get
            {
                // The key includes the control ID, so each instance on a page has its own cache
                // entry.
                List<KeyValuePair<int, string>> lApplicationTags = this.ViewState[this.ID + "_application_tags"] as List<KeyValuePair<int, string>>;

                if (lApplicationTags == null)
                {
                    lApplicationTags = new List<KeyValuePair<int, string>>();
                 
                    ApplicationReader appClient = new ApplicationReader();
                    // Tags come from the first application returned for this fixed type name; if
                    // none is found, the list stays empty.
                    List<ApplicationBag> applications = new List<ApplicationBag>(appClient.GetByBOType("WelmeRel.SiteAdminApplication.SiteAdminApplication"));
                                                            
                    if (applications.Count > 0)
                    {
                        ApplicationBag siteAdminApp = applications[0];
                         ApplicationTagManager appTags = new ApplicationTagManager();
                         foreach (ApplicationTag appTag in appTags.GetApplicationTags(siteAdminApp.ID))
                         {
                             lApplicationTags.Add(new KeyValuePair<int,string>(appTag.ID, appTag.Name));
                         }
                    }

                    // An empty list is cached as well, so a missing application is not looked up
                    // again while this view state lasts.
                    this.ViewState[this.ID + "_application_tags"] = lApplicationTags;
                }

                return lApplicationTags;
            }
        }

        /// <summary>
        /// The values were set from integer ids in BindApplicationTags, which is why int.Parse is
        /// expected to succeed.
        /// </summary>
        protected int[] GetSelectedApplicationTags()
        {
            List<int> lAppTags = new List<int>();
            foreach (ListItem li in CheckBoxListApplicationTags.Items)
            {
                if (li.Selected)
                {
                    lAppTags.Add(int.Parse(li.Value));
                }
            }

            return lAppTags.ToArray();
        }

        protected string[] GetEmailAddressPatterns()
        {
            // Mono renders the box's text after a line break and the writer's indentation (tabs), and
            // a browser posts the indentation back; it is no part of a pattern.
            string value = TextBoxEmailAddressPatterns.Text.TrimStart('\t');
            List<string> patterns = new List<string>();
            if (!(string.IsNullOrEmpty(value)))
            {
                patterns.AddRange(value.Split(new string[] {"\n", "\r", ";", ","}, StringSplitOptions.RemoveEmptyEntries));
            }
            return patterns.ToArray();
        }

        /// <summary>
        /// No input on the form backs this value. Only FromProvider sets it, and a missing value
        /// reads as false; ToProvider passes it on for existing providers.
        /// </summary>
        public bool ProviderEnabled
        {
            get
            {
                object oEnabled = this.ViewState["ProviderEnabled"];
                return (oEnabled != null && (bool)oEnabled);
            }
            set { this.ViewState["ProviderEnabled"] = value; }
        }

        /// <summary>
        /// ProviderEnabled and the cached tag list survive a reset; only the visible fields, hidden
        /// ids and selections are cleared.
        /// </summary>
        public virtual void ResetForm()
        {
            ResetErrorLabels();
            HiddenFieldID.Value = string.Empty;
            HiddenFieldTypeID.Value = string.Empty;
            TextBoxProviderName.Text = string.Empty;
            TextBoxBOType.Text = string.Empty;
            TextBoxEmailAddressPatterns.Text = string.Empty;
            foreach (ListItem li in CheckBoxListApplicationTags.Items)
            {
                li.Selected = false;                
            }

            if (ProviderDetailsControl != null)
            {
                ProviderDetailsControl.ResetForm();
            }                               
        }

        protected virtual void ResetErrorLabels()
        {
            LabelNameError.Text = string.Empty;
            LabelEmailAddressPatternsError.Text = string.Empty;
        }

        /// <summary>
        /// This is an iterator, so nothing runs, not even the label reset, until a caller
        /// enumerates it.
        /// </summary>
        [CustomValidation]
        public virtual IEnumerable<ValidationError> Validate()
        {
            ResetErrorLabels();

            // Validate that we have at least a name
            if(string.IsNullOrEmpty(TextBoxProviderName.Text.Trim()))
            {
                nLogger.Warn("No name specified for message provider");
                
                LabelNameError.Text = "You must enter a name";
                yield return new ValidationError(LabelNameError.Text, Severity.Error);
            }
            else
            {
                if (TextBoxProviderName.Text != null && TextBoxProviderName.Text.Trim().Length > 64)
                {
                    nLogger.Warn("Name is more than 64 characters for message provider");
                    
                    LabelNameError.Text = "Please enter a maximum of 64 characters for name";
                    yield return new ValidationError(LabelNameError.Text, Severity.Error);
                }
            }
            
            // Errors from the details control follow this control's own errors in the sequence.
            if (ProviderDetailsControl != null)
            {
                foreach (ValidationError ve in ProviderDetailsControl.Validate())
                {
                    yield return ve;
                }
            }
        }

        /// <summary>
        /// Returns the text after the last dot: "A.B.C" gives "C", a name with no dot is returned
        /// whole, and null gives an empty string.
        /// </summary>
        protected string ParseBOType(string strBOType)
        {
            string strParsedBOType = "";
            if (strBOType != null)
            {
                string[] strBOTypeSplit = strBOType.Split('.');

                if (strBOTypeSplit.Length > 0)
                {
                    strParsedBOType = strBOTypeSplit[strBOTypeSplit.Length - 1];
                }
            }
            return strParsedBOType;
        }

        /// <summary>
        /// Replaces any details control that was loaded before, both in the placeholder and in the
        /// field the forwarding methods use.
        /// </summary>
        public void LoadDetailsControl(EmailDetailsControlBase ctrlProviderDetails)
        {
            this.PlaceHolderProviderDetails.Controls.Clear();
            this.ProviderDetailsControl = ctrlProviderDetails;
            this.PlaceHolderProviderDetails.Controls.Add(this.ProviderDetailsControl);
        }

        public virtual EmailRouteProviderBag ToProvider()
        {
            EmailRouteProviderBag ret = null;

            // Returns null whenever validation reports any error, so callers must check for null
            // before saving.
            Validator validator = new Validator();
            List<ValidationError> lValidationErrors = new List<ValidationError>(validator.Validate(this));           
            if (lValidationErrors.Count == 0)
            {
                int iTypeID = int.Parse(this.HiddenFieldTypeID.Value);
                string strName = this.TextBoxProviderName.Text.Trim();                

                int[] applicationTags = GetSelectedApplicationTags();
                string[] emailAddressPatterns = GetEmailAddressPatterns();

                // With no details control, the URL, credential, SMTP and other values come from a
                // blank bag.
                EmailRouteProviderBag emailProvider = new EmailRouteProviderBag();
                if (ProviderDetailsControl != null)
                {                    
                    // The cast throws if the details control returns a different provider type.
                    emailProvider = (EmailRouteProviderBag)ProviderDetailsControl.ToProvider();
                }


                // A non-empty id that parses to zero or less matches neither branch, and ret stays
                // null. A non-numeric id makes int.Parse throw.
                if (!string.IsNullOrEmpty(HiddenFieldID.Value))
                {
                    int iID = int.Parse(HiddenFieldID.Value);
                    if (iID > 0)
                    {
                        // For an existing provider, empty password boxes are passed on as null
                        // rather than as empty strings.
                        string password = string.IsNullOrEmpty(emailProvider.Password) ? null : emailProvider.Password;
                        string smtpPassword = string.IsNullOrEmpty(emailProvider.SmtpPassword) ? null : emailProvider.SmtpPassword;
                        ret = new EmailRouteProviderBag(
                          new ProviderBag(iID, null, strName, ProviderEnabled, iTypeID,
                                          emailProvider.Created,
                                          emailProvider.Url,
                                          emailProvider.Username,
                                          password,
                                          emailProvider.CallInterval,
                                          emailProvider.CustomLong,
                                          emailProvider.CustomString,
                                          emailProvider.Timeout,
                                          emailProvider.RouteLabel,
                                          emailProvider.DefaultProvider,
                                          emailProvider.IsStarted), int.MinValue, applicationTags, emailAddressPatterns, emailProvider.SmtpSender,
                          emailProvider.SmtpHostname, emailProvider.SmtpPortNumber,
                          emailProvider.SmtpUsername, smtpPassword, emailProvider.SmtpSslEnabled);                        
                    }
                }
                else
                {
                    // A new provider gets id 0 and is always enabled; its passwords are passed on
                    // exactly as entered, even when empty.
                    ret = new EmailRouteProviderBag(
                        new ProviderBag(0, null, strName, true, iTypeID,
                                        emailProvider.Created,
                                        emailProvider.Url,
                                        emailProvider.Username,
                                        emailProvider.Password,
                                        emailProvider.CallInterval,
                                        emailProvider.CustomLong,
                                        emailProvider.CustomString,
                                        emailProvider.Timeout,
                                        emailProvider.RouteLabel,
                                        emailProvider.DefaultProvider,
                                        emailProvider.IsStarted), 0, applicationTags, emailAddressPatterns, emailProvider.SmtpSender,
                        emailProvider.SmtpHostname, emailProvider.SmtpPortNumber,
                        emailProvider.SmtpUsername, emailProvider.SmtpPassword, emailProvider.SmtpSslEnabled);
                }
            }

            return ret;
        }
    }
}
