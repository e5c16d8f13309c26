/*
 * Edits the single URL of an SMS route provider. FromProvider shows the stored URL. Validate
 * rejects a trimmed entry that is blank or longer than 255 characters and sets LabelUrlError.
 * ToProvider puts the trimmed URL into the Url field of a new ProviderBag whose other values are
 * defaults.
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

namespace WelmeRel.WebControls.Providers.Controls
{
    public class UrlProviderControl : DetailsControlBase
    {
        protected TextBox TextBoxProviderUrl;
        protected Label LabelUrlError;

        /// <summary>
        /// Only delegates to the base class and adds no behaviour of its own.
        /// </summary>
        protected override void Page_Load( object sender, EventArgs e )
        {
            base.Page_Load( sender, e);
        }

        public override void FromProvider( SmsRouteProviderBag provider )
        {
            if( provider != null )
            {
                TextBoxProviderUrl.Text = provider.Url;
            }
        }

        public override void ResetForm()
        {
            // Clearing the label matters because Validate sets it only on failure.
            ResetErrorLabels();

            TextBoxProviderUrl.Text = string.Empty;
        }

        protected void ResetErrorLabels()
        {
            LabelUrlError.Text = string.Empty;
        }

        /// <summary>
        /// An iterator: the checks and label changes run only when the caller enumerates the
        /// result.
        /// </summary>
        public override IEnumerable<ValidationError> Validate()
        {
            // An entry of only whitespace trims to empty and is rejected here.
            if( string.IsNullOrEmpty( TextBoxProviderUrl.Text.Trim() ) )
            {
                nLogger.Warn( "No URL specified for message provider" );
                LabelUrlError.Text = "You must enter a URL";
                yield return new ValidationError( "You must enter a URL", Severity.Error );
            }

            // The length is measured after trimming, so 255 characters pass and 256 fail. A blank
            // entry is never over 255, so at most one of the two errors is produced.
            if (TextBoxProviderUrl.Text != null && TextBoxProviderUrl.Text.Trim().Length > 255) 
            {
                nLogger.Warn("URL is more than 255 characters for message provider");
                LabelUrlError.Text = "Please enter a maximum of 255 characters for URL";
                yield return new ValidationError("Please enter a maximum of 255 characters for URL", Severity.Error);
            }
            yield break;
        }

        public override SmsRouteProviderBag ToProvider()
        {
            // The URL is trimmed here as in Validate, so the stored value is the same text that
            // passed the length check.
            string url = TextBoxProviderUrl.Text.Trim();

            const int id = 0;

            ProviderBag pBag = new ProviderBag( id, // ID
                                                null, // BOType
                                                null, // Name
                                                true, // Enabled
                                                0, // TypeID
                                                DateTime.MinValue, // Created
                                                url, // Url
                                                null, // Username
                                                null, // Password
                                                0, // CallInterval
                                                0, // CustomLong
                                                null, // CustomString
                                                0, // CallTimeout
                                                null, // RouteLabel
                                                false, //DefaultProvider
                                                true //isStarted
            );

            // The MSISDN is set to MSISDN.Empty and the execution order to 0. ApplicationTags and
            // PhoneNumbers are null, which ViewPhoneNumbers shows as "All".
            return new SmsRouteProviderBag( pBag,
                                            0,                                  // ExecutionOrder
                                            null,                               // ApplicationTags
                                            null,                               // PhoneNumbers
                                            MSISDN.Empty );                     // MSISDN
        }
    }
}
