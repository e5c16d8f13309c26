/*
 * Describes the SignUp application to the Privitix application framework: a fixed name, an empty
 * description, and SignUpApplication as the type to host. It sets up no privileges on install or
 * upgrade. It also holds the settings keys the application reads, each paired with its default
 * value. The Loadable attribute marks the definition as installable.
 */
using static Privitix.Localization.Language;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using NLog;

using Privitix.Web.Application;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Localization;
using Privitix.Mail;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.VehicleTracker;

namespace WelmeRel.SignUp.Application
{
    [LoadableAttribute(Installable=true)]
    public class SignUpApplicationDefinition : ApplicationDefinition
    {
        public override string Name
        {
            get { return "SignUp"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override Type ApplicationType
        {
            get { return typeof(SignUpApplication); }
        }

        /// <summary>
        /// Left empty, so moving from oldVersion to newVersion adds or changes no privileges for
        /// this application.
        /// </summary>
        protected override void SetupPrivileges(Version oldVersion, Version newVersion)
        {
        }

        /// <summary>
        /// Each entry pairs a settings key string with its default value, and the key text matches
        /// the field name. Renaming a field does not change the stored key unless the string is
        /// changed too.
        /// </summary>
        public static class SettingsKeys
        {
            public static KeyValuePair<string, int> SIGNUP_APP_MAX_USERS = new KeyValuePair<string, int>("SIGNUP_APP_MAX_USERS", 0);
            public static KeyValuePair<string, int> SIGNUP_APP_EXPIRE = new KeyValuePair<string, int>("SIGNUP_APP_EXPIRE",14);
            public static KeyValuePair<string, bool> SIGNUP_APP_DISABLE_DEVICDEF_ = new KeyValuePair<string, bool>("SIGNUP_APP_DISABLE_DEVICDEF_", false);
            //e.g. SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT = "WelmeRel Signup Confirmation"
            public static KeyValuePair<string, string> SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT = new KeyValuePair<string, string>("SIGNUP_APP_MAIL_MAIL_SIGNUP_SUBJECT", "WelmeRel Sign Up Confirmation");
        }
    }
}
