/*
 * Edits the SMTP settings of an email route provider in a web form. FromProvider copies a stored
 * EmailRouteProviderBag into the text boxes and the SSL checkbox. Validate checks the entries and
 * fills the error label of each failing field, and ToProvider builds a new bag from the trimmed
 * entries. ResetForm clears fields and labels alike. ToProvider parses the port with int.Parse, so
 * it needs a Validate pass with no errors first; otherwise a non-numeric port throws a
 * FormatException.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net;
using Privitix.Message;
using Privitix.Diagnostics;
using Privitix.Validation;

using WelmeRel.WebControls.Providers;

namespace WelmeRel.WebControls.Providers.Controls
{
    public class EmailSmtpProviderControl : EmailDetailsControlBase
    {
        protected TextBox TextBoxSenderAddress;
        protected Label LabelSenderAddressError;
        protected TextBox TextBoxSMTPHostname;
        protected Label LabelSMTPHostnameError;
        protected TextBox TextBoxSMTPPort;
        protected Label LabelSMTPPortError;
        protected TextBox TextBoxSMTPUsername;
        protected TextBox TextBoxSMTPPassword;
        protected Label LabelSMTPPasswordError;
        protected CheckBox CheckBoxSSL;

        public override void FromProvider( EmailRouteProviderBag provider )
        {
            if( provider != null )
            {
                TextBoxSenderAddress.Text = provider.SmtpSender;
                TextBoxSMTPHostname.Text = provider.SmtpHostname;
                // A provider without a stored port shows an empty box, which Validate then rejects
                // until a port is entered.
                TextBoxSMTPPort.Text = provider.SmtpPortNumber.HasValue ? provider.SmtpPortNumber.Value.ToString() : string.Empty;
                // The stored password is not copied back into TextBoxSMTPPassword, so that box
                // keeps whatever it already held, which is empty after ResetForm.
                TextBoxSMTPUsername.Text = provider.SmtpUsername;
                CheckBoxSSL.Checked = provider.SmtpSslEnabled.GetValueOrDefault( false );
            }
        }

        public override void ResetForm()
        {
            // Error labels are cleared here because Validate only sets labels for failing fields
            // and never blanks the others.
            ResetErrorLabels();

            TextBoxSenderAddress.Text = string.Empty;
            TextBoxSMTPHostname.Text = string.Empty;
            TextBoxSMTPPort.Text = string.Empty;
            TextBoxSMTPUsername.Text = string.Empty;
            TextBoxSMTPPassword.Text = string.Empty;
            CheckBoxSSL.Checked = false;
        }

        protected void ResetErrorLabels()
        {
            LabelSenderAddressError.Text = string.Empty;
            LabelSMTPHostnameError.Text = string.Empty;
            LabelSMTPPortError.Text = string.Empty;
            LabelSMTPPasswordError.Text = string.Empty;
        }

        /// <summary>
        /// This is an iterator: no check, log line or label change runs until the caller enumerates
        /// the result. Each failing check yields one error and sets the label of its field.
        /// </summary>
        public override IEnumerable<ValidationError> Validate()
        {
            // The sender is trimmed before the email check, so surrounding spaces do not cause a
            // rejection.
            if( !Privitix.Directory.User.IsValidEmail( TextBoxSenderAddress.Text.Trim() ) )
            {
                nLogger.Warn( "No valid sender specified for message provider" );
                LabelSenderAddressError.Text = "You must specify a valid email address";
                yield return new ValidationError( "You must specify a valid email address", Severity.Error );
            }

            if( string.IsNullOrEmpty( TextBoxSMTPHostname.Text.Trim() ) )
            {
                nLogger.Warn( "No hostname specified for message provider" );
                LabelSMTPHostnameError.Text = "You must specify a hostname";
                yield return new ValidationError( "You must specify a hostname", Severity.Error );
            }

            int iPortNumber = 0;

            // TryParse fails on empty or non-numeric text such as "abc", and iPortNumber is then
            // left at 0.
            if( !int.TryParse( TextBoxSMTPPort.Text.Trim(), out iPortNumber ) )
            {
                nLogger.Warn( "No valid port number for message provider" );
                LabelSMTPPortError.Text = "You must specify a valid port number";
                yield return new ValidationError( "You must specify a valid port number", Severity.Error );
            }
            else if( iPortNumber < 0 || iPortNumber > 65535 )
            {
                // This branch runs only after a successful parse, when the value is outside 0 to
                // 65535 inclusive. For example, "70000" parses but is rejected here, and so is
                // "-1".
                nLogger.Warn( "No valid port number for message provider" );
                LabelSMTPPortError.Text = "Port number should be between 0 - 65535";
                yield return new ValidationError( "Port number should be between 0 - 65535", Severity.Error );
            }

            if( !int.TryParse( TextBoxSMTPPort.Text.Trim(), out iPortNumber ) )
            {
                nLogger.Warn( "No valid port number for message provider" );
                LabelSMTPPortError.Text = "You must specify a valid port number";
                yield return new ValidationError( "You must specify a valid port number", Severity.Error );
            }

            yield break;
        }

        public override EmailRouteProviderBag ToProvider()
        {
            // A blank username falls back to the trimmed sender address, so the SMTP login
            // defaults to the sender.
            string username = TextBoxSMTPUsername.Text.Trim();
            const int id = 0;

            if( string.IsNullOrEmpty( username ) )
            {
                username = TextBoxSenderAddress.Text.Trim();
            }

            // The base ProviderBag gets only defaults, with ID 0 and enabled and started set to
            // true. The SMTP values travel in the EmailRouteProviderBag fields rather than in the
            // Url, Username and Password of this bag.
            ProviderBag pBag = new ProviderBag( id, // ID
                                                null, // BOType
                                                null, // Name
                                                true, // Enabled
                                                0, // TypeID
                                                DateTime.MinValue, // Created
                                                null, // Url
                                                null, // Username
                                                null, // Password
                                                0, // CallInterval
                                                0, // CustomLong
                                                null, // CustomString
                                                0, // CallTimeout
                                                null, // RouteLabel
                                                false, //DefaultProvider
                                                true //IsStarted
                );

            // Every text value is trimmed, the password included, so leading or trailing spaces in
            // a password are dropped.
            return new EmailRouteProviderBag( pBag,
                                              0,                                    // ExecutionOrder
                                              null,                                 // ApplicationTags
                                              null,                                 // PhoneNumbers
                                              TextBoxSenderAddress.Text.Trim(),     // SmtpSender
                                              TextBoxSMTPHostname.Text.Trim(),      // SmtpHostname
                                              int.Parse( TextBoxSMTPPort.Text.Trim() ),
                                              username,                             // SmtpUsername
                                              TextBoxSMTPPassword.Text.Trim(),      // SmtpPassword
                                              CheckBoxSSL.Checked );                // SmtpSslEnabled
        }
    }
}
