/*
 * Requires a well-formed email address: the client rule is "email" with the value true, and the
 * server check tests a non-empty string by trying to build a MailAddress from it.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Privitix.Validation.Client
{
    [Obsolete("Client side validation now found under Privitix.Validation.Framework")]
    public class EmailAttribute : ClientValidationAttribute
    {
        public EmailAttribute() : base("Please enter a valid email address.")
        {
        }

        public override string ClientKey
        {
            get
            {
                return "email";
            }
        }

        public override object ClientValue
        {
            get
            {
                return true;
            }
        }

        public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable)
        {
            string strValue;
            // Non-string values, null and empty strings produce no error, so emptiness must be
            // enforced by a separate rule.
            if (GetStringValue(oValue, out strValue))
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    bool bEmailOK = false;
                    try
                    {
                        new MailAddress(strValue);
                        bEmailOK = true;
                    }
                    catch (FormatException)
                    {
                    }

                    if (!bEmailOK) { yield return new ValidationError(Key, strKey); }
                }
            }
        }
    }
}
