/*
 * Edits two limits of the current signup application: the maximum user count and the expiry value.
 * Load writes the stored values into the text boxes, or the keys' defaults when nothing is stored.
 * Update parses both boxes and saves them in one transaction, showing any error on
 * LabelErrorMessage.
 */
using System;
using WelmeRel.SignUp.Web;
using System.Web.UI.WebControls;
using Privitix.Directory;
using WelmeRel.SignUp.Application;
using Privitix.DAO;
using Privitix.Web;
using Privitix.Localization;

namespace WelmeRel.SignUp.WebUI
{
    public class SettingsApplicationSettings : WelmeRel.WebControls.TabContent
    {
        protected DropDownList DropDownListApplicationTypes;
        protected TextBox TextBoxMaxUsers;
        protected TextBox TextBoxMaxSms;
        protected TextBox TextBoxExpire;
        protected Button ButtonUpdate;
        protected Label LabelErrorMessage;

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            LabelErrorMessage.Text = string.Empty;
        }

        public override void Load()
        {
            BindControls();
        }

        protected void BindControls()
        {
            object objMaxUsers = SignUpApp.Settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAX_USERS.Key);
            // A null stored value falls back to the key's default. A stored value must be a boxed
            // int, because the cast throws on any other type.
            int iMaxUsers = objMaxUsers == null ? SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAX_USERS.Value : (int)objMaxUsers;
            object objExpire = SignUpApp.Settings.GetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_EXPIRE.Key);
            int iExpire = objExpire == null ? SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_EXPIRE.Value : (int)objExpire;

            TextBoxMaxUsers.Text = iMaxUsers.ToString();
            TextBoxExpire.Text = iExpire.ToString();
        }

        public SignUpApplication SignUpApp
        {
            // Returns null when the context's application is not a SignUpApplication.
            get { return this.WebContext.Application as SignUpApplication; }
        }

        public override string Title
        {
            get { return "Application Settings"; }
        }

        protected override ServiceIncludes ServiceIncludes
        {
            get { return ServiceIncludes.Javascript; }
        }

        /// <summary>
        /// Runs the base handler first, then shows the exception's message in preference to
        /// strMessage.
        /// </summary>
        protected override void OnError(string strMessage, Exception ex)
        {
            base.OnError(strMessage, ex);
            if (ex != null)
                LabelErrorMessage.Text = ex.Message;
            else if (strMessage != null)
                LabelErrorMessage.Text = strMessage;
        }

        protected void ButtonUpdate_Click(object sender, EventArgs e)
        {
            Transaction t = SignUpApp.BeginTransaction();

            try
            {
                // int.Parse throws on text such as "" or "ten". If the max-users box fails, the
                // expiry value has already been set in memory, but Update is never reached and the
                // transaction is rolled back.
                SignUpApp.Settings.SetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_EXPIRE.Key, int.Parse(TextBoxExpire.Text));
                SignUpApp.Settings.SetValue(SignUpApplicationDefinition.SettingsKeys.SIGNUP_APP_MAX_USERS.Key, int.Parse(TextBoxMaxUsers.Text));
                SignUpApp.Settings.Update();

                t.Commit();
            }
            catch (Exception ex)
            {
                t.Rollback();
                OnError(null, ex);
            }
        }
    }
}
