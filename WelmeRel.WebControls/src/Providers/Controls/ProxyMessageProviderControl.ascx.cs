/*
 * Edits the username and password of an SMS proxy route provider. FromProvider fills in the
 * username and stores the provider ID in a hidden field. When the provider has a username, it also
 * puts the placeholder m_strDummyPassword into both password boxes. GetPassword treats that
 * placeholder or an empty box as "no new password" and returns null. Validate combines that null
 * with the hidden ID to require a password only when no stored ID is present, and ToProvider
 * passes the username and GetPassword's result into a new ProviderBag.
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
using System.Text.RegularExpressions;

namespace WelmeRel.WebControls.Providers.Controls
{
    public class ProxyMessageProviderControl : DetailsControlBase
    {
        protected HiddenField HiddenFieldID;
        protected TextBox TextBoxUsername;
        protected Label LabelUsernameError;
        protected TextBox TextBoxPwd1;
        protected Label LabelPasswordError;
        protected TextBox TextBoxPwd2;
        protected Label LabelConfirmPasswordError;

        /// <summary>
        /// Placeholder shown in both password boxes for an existing provider. GetPassword compares
        /// against it so the placeholder is never returned as a password.
        /// </summary>
        readonly string m_strDummyPassword = string.Empty;

        public override void ResetForm()
        {
            ResetErrorLabels();

            TextBoxUsername.Text = string.Empty;
            TextBoxPwd1.Text = string.Empty;
            TextBoxPwd2.Text = string.Empty;
            // Clearing the hidden ID makes Validate treat the form as a new provider, for which a
            // password is required.
            HiddenFieldID.Value = string.Empty;
        }

        protected void ResetErrorLabels()
        {
            LabelUsernameError.Text = string.Empty;
            LabelPasswordError.Text = string.Empty;
            LabelConfirmPasswordError.Text = string.Empty;
        }

        public override void FromProvider( SmsRouteProviderBag provider )
        {
            if( provider != null )
            {
                TextBoxUsername.Text = provider.Username;
                // The ID is kept only so that Validate can tell an existing provider, with a
                // nonzero ID, from a new one.
                HiddenFieldID.Value = provider.ID.ToString();

                if( !string.IsNullOrEmpty( provider.Username ) )
                {
                    TextBoxPwd1.Text = TextBoxPwd2.Text = m_strDummyPassword;
                }
            }
        }

        public override SmsRouteProviderBag ToProvider()
        {
            string username = TextBoxUsername.Text.Trim();
            // This is null when no new password was typed, and that null is what the ProviderBag
            // receives.
            string password = GetPassword();

            const int id = 0;

            ProviderBag pBag = new ProviderBag( id, // ID
                                                null, // BOType
                                                null, // Name
                                                true, // Enabled
                                                0, // TypeID
                                                DateTime.MinValue, // Created
                                                null, // Url
                                                username, // Username
                                                password, // Password
                                                0, // CallInterval
                                                0, // CustomLong
                                                null, // CustomString
                                                0, // CallTimeout
                                                null, // RouteLabel
                                                false,  //DefaultProvider
                                                true //isStarted
            );

            return new SmsRouteProviderBag( pBag,
                                            0,                                  // ExecutionOrder
                                            null,                               // ApplicationTags
                                            null,                               // PhoneNumbers
                                            MSISDN.Empty );                     // MSISDN
        }

        protected string GetPassword()
        {
            // A password counts as entered only if the box is non-empty and differs from the
            // placeholder. Otherwise null is returned, and callers read that as "no new password".
            if( !string.IsNullOrEmpty( TextBoxPwd1.Text ) && TextBoxPwd1.Text != m_strDummyPassword )
            {
                return TextBoxPwd1.Text;
            }
            return null;
        }

        public override IEnumerable<ValidationError> Validate()
        {
            // The pattern needs a first character other than underscore, followed by at least two
            // word characters, "@" or ".". For example, "ab1" matches, and "_abc" fails at its
            // first character.
            Regex regex = new Regex( "^[^_][\\w_@.]{2,15}" );

            if( !regex.IsMatch( TextBoxUsername.Text.Trim() ) )
            {
                string vv = "Please enter valid username - between 2 and 15 characters long.";
                LabelUsernameError.Text = vv;
                yield return new ValidationError( vv, Severity.Error );
            }

            string pwd1 = GetPassword();

            if( pwd1 == null )
            {
                int nInt = 0;
                // TryParse leaves nInt at 0 when the hidden value is empty or non-numeric, so such
                // a form is handled as a new provider.
                int.TryParse( HiddenFieldID.Value, out nInt );

                // A missing password is an error only for a new provider. An existing one may
                // leave the box unchanged to keep its stored password.
                if( nInt == 0 )
                {
                    string strMessage = "Please enter password";
                    LabelPasswordError.Text = strMessage;
                    yield return new ValidationError( strMessage, Severity.Error );
                }
            }
            else if( pwd1.Length < 5 )
            {
                // Only a newly typed password is length-checked. "abcd" fails, and "abcde" passes.
                string strMessage = "Please enter minimum 5 characters for password";
                LabelPasswordError.Text = strMessage;
                yield return new ValidationError( strMessage, Severity.Error );
            }

            // The raw box texts are compared, not GetPassword's result, so both boxes must hold
            // the same text, whether that is the placeholder or a new entry.
            if( TextBoxPwd1.Text != TextBoxPwd2.Text )
            {
                string strMessage = "Passwords do not match";
                LabelConfirmPasswordError.Text = strMessage;
                yield return new ValidationError( strMessage, Severity.Error );
            }
        }
    }
}
