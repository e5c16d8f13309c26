/*
 * Edits the URL, username and password of an HTTP message provider in an ASP.NET form.
 * FromProvider fills the boxes from a stored provider, Validate checks lengths and that the two
 * passwords match, and ToProvider builds a new provider bag from the form. ResetForm clears the
 * boxes and the error labels.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Message;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Providers;
using WelmeRel.WebControls.Providers;
using Privitix.Validation;

namespace WelmeRel.HttpMessage
{
	public class HttpMessageProviderControl : DetailsControlBase
	{
		protected TextBox TextBoxProviderUrl;
		protected Label LabelUrlError;
		protected TextBox TextBoxProviderUsername;
		protected Label LabelUsernameError;
		protected TextBox TextBoxProviderPassword;
		protected Label LabelPasswordError;
		protected TextBox TextBoxProviderConfirmPassword;
		protected Label LabelConfirmPasswordError;

        /// <summary>
        /// No per-type setup is needed, so this does nothing.
        /// </summary>
        public override void InitControls(int iTypeID, string strTypeName)
		{
		}

		public override void FromProvider(SmsRouteProviderBag provider)
		{
			if (provider != null)
			{
				TextBoxProviderUrl.Text = provider.Url;
				TextBoxProviderUsername.Text = provider.Username;
				TextBoxProviderPassword.Text = provider.Password;
				// The stored password is copied into both boxes, so an unchanged form passes the
				// match check in Validate.
				TextBoxProviderConfirmPassword.Text = provider.Password;
			}			
		}

		public override void ResetForm()
		{
			ResetErrorLabels();

			TextBoxProviderUrl.Text = String.Empty;
			TextBoxProviderUsername.Text = String.Empty;
			TextBoxProviderPassword.Text = String.Empty;
			TextBoxProviderConfirmPassword.Text = String.Empty;
		}

		protected void ResetErrorLabels()
		{
			LabelUrlError.Text = String.Empty;
			LabelUsernameError.Text = String.Empty;
			LabelPasswordError.Text = String.Empty;
			LabelConfirmPasswordError.Text = String.Empty;
		}

		/// <summary>
		/// Runs lazily as an iterator: each error label is set only when the caller enumerates that
		/// far, and a caller that stops at the first error leaves later labels untouched. Labels
		/// are only ever set here; ResetErrorLabels clears them. The URL and username limits apply
		/// after trimming, while the password is measured and compared untrimmed, the same way
		/// ToProvider stores it.
		/// </summary>
		public override IEnumerable<ValidationError> Validate()
		{
			// Url
			if (String.IsNullOrEmpty(TextBoxProviderUrl.Text.Trim()))
			{
				DetailsControlBase.nLogger.Warn("No URL specified for message provider");
				LabelUrlError.Text = "You must enter a URL";
				yield return new ValidationError("You must enter a URL", Severity.Error);
			}
			// An empty URL and an over-long URL are tested separately, but only one of them can be
			// true for the same text.
			if (TextBoxProviderUrl.Text != null && TextBoxProviderUrl.Text.Trim().Length > 255)
			{
				DetailsControlBase.nLogger.Warn("URL is more than 255 characters for message provider");
				LabelUrlError.Text = "Please enter a maximum of 255 characters for URL";
				yield return new ValidationError("Please enter a maximum of 255 characters for URL", Severity.Error);
			}

			// Username
			if (TextBoxProviderUsername.Text != null && TextBoxProviderUsername.Text.Trim().Length > 64)
			{
				DetailsControlBase.nLogger.Warn("Username is more than 64 characters for message provider");
				LabelUsernameError.Text = "Please enter a maximum of 64 characters for username";
				yield return new ValidationError("Please enter a maximum of 64 characters for username", Severity.Error);
			}

			// Password
			if (TextBoxProviderPassword.Text != null && TextBoxProviderPassword.Text.Length > 64)
			{
				DetailsControlBase.nLogger.Warn("Password is more than 64 characters for message provider");
				LabelPasswordError.Text = "Please enter a maximum of 64 characters for password";
				yield return new ValidationError("Please enter a maximum of 64 characters for password", Severity.Error);
			}

			// Check so passwords match
			if (TextBoxProviderPassword.Text != TextBoxProviderConfirmPassword.Text)
			{
				DetailsControlBase.nLogger.Warn("Passwords do not match for message provider");
				LabelConfirmPasswordError.Text = "Passwords do not match";
				yield return new ValidationError("Passwords do not match", Severity.Error);
			}            
		}

		public override SmsRouteProviderBag ToProvider()
		{
			string url = TextBoxProviderUrl.Text.Trim();
			string username = TextBoxProviderUsername.Text.Trim();
			string password = TextBoxProviderPassword.Text;

			// Only url, username and password come from the form. Every other argument is a fixed
			// zero, null, false or true, DateTime.MinValue or MSISDN.Empty.
			return new SmsRouteProviderBag(new ProviderBag(0, null, null, true, 0, DateTime.MinValue, url, username, password, 0, 0, null, 0, null, false, true), 0, null, null, MSISDN.Empty);
		}
	}
}
