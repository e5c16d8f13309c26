/*
 * Edits the sender address and subject of the signup e-mail for the current application. Load
 * fills both text boxes from the application's settings. When the application has no stored
 * values, the sender comes from site-level settings and the subject from the key's default. Saving
 * checks the sender format, writes both values and commits; on failure it rolls back and shows the
 * error in red on LabelMessage.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Directory;
using WelmeRel.SignUp.Application;

namespace WelmeRel.SignUp.WebUI
{
    public class EmailTemplate : WelmeRel.WebControls.TabContent
    {
        protected TextBox TextBoxSenderAddress;
        protected TextBox TextBoxSubject;
        protected Button ButtonSave;
        protected Label LabelMessage;

        /// <summary>
        /// Resets the message text and colour on every request, so a red error from an earlier
        /// postback does not carry over.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            LabelMessage.Text = string.Empty;
            LabelMessage.ForeColor = Color.Black;
        }

        public override void Load()
        {
            BindControls();
        }

        /// <summary>
        /// Admin uses this as the page title when the panel is opened, and the menu lists the panel
        /// by it.
        /// </summary>
        public override string Title
        {
            get { return "E-mail"; }
        }

        protected override Privitix.Web.ServiceIncludes ServiceIncludes
        {
            get { return Privitix.Web.ServiceIncludes.Javascript; }
        }

        protected void Buttonsave_Click(object sender, EventArgs e)
        {
            ApplicationSettings settings = new ApplicationSettings();
            Privitix.DAO.Transaction t = settings.BeginTransaction();

            try
            {
                string strEmailSender = TextBoxSenderAddress.Text;
                string strSubject = TextBoxSubject.Text;

                // The validation throws inside the try, so an invalid sender rolls back the
                // transaction and shows its message on the label; nothing is written.
                if (!User.IsValidEmail(strEmailSender))
                    throw new Exception("E-Mail address was not in a valid format");

                settings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, WebContext.Application.ID);
                settings.SetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_SENDER, strEmailSender);
                settings.SetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT.Key, strSubject);

                settings.Update();
                t.Commit();
            }
            catch (Exception ex)
            {
                t.Rollback();
                OnError(null, ex);
            }
        }

        protected void BindControls()
        {
            ApplicationSettings settings = new ApplicationSettings();
            Privitix.DAO.Transaction t = settings.BeginTransaction();

            try
            {
                settings.LoadByNamespaceAndAppID(Settings.WelmeRelServerNamespace, WebContext.Application.ID);

                // The "as string" cast gives null both for a missing value and for a non-string
                // one. Either case falls back to the site-level sender.
                string strEmailSender = settings.GetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_SENDER) as string;
                if (strEmailSender == null)
                {
                    SiteSettings siteSettings = new SiteSettings();
                    siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
                    strEmailSender = siteSettings.GetValue(Privitix.Mail.SettingsKeys.MAIL_SMTP_SENDER) as string;
                }

                string strSubject = settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT.Key) as string;
                if (strSubject == null)
                    strSubject = SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT.Value;

                TextBoxSenderAddress.Text = strEmailSender;
                TextBoxSubject.Text = strSubject;

                t.Commit();
            }
            catch (Exception ex)
            {
                t.Rollback();
                OnError(null, ex);
            }
        }

        /// <summary>
        /// Unlike Admin.OnError, the exception's message takes priority over strMessage here. The
        /// label turns red in both cases.
        /// </summary>
        protected override void OnError(string strMessage, Exception ex)
        {
            base.OnError(strMessage, ex);
            LabelMessage.ForeColor = Color.Red;

            if (ex != null)
                LabelMessage.Text = ex.Message;
            else if(strMessage != null)
                LabelMessage.Text = strMessage;
        }
    }
}
