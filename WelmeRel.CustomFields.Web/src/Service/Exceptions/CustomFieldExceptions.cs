/*
 * Declares the three exceptions that EditCustomFieldValue throws to tell apart a missing template
 * or field, a hidden field and a rejected value; each only passes its message to Exception.
 */
using System;

namespace WelmeRel.CustomFields.Web.Service.Exceptions
{
    public class CustomFieldDisabledException : Exception
    {
        public CustomFieldDisabledException(string strMessage)
            : base(strMessage)
        {
        }
    }

    public class CustomFieldInvalidValueException : Exception
    {
        public CustomFieldInvalidValueException(string strMessage)
            : base(strMessage)
        {
        }
    }

    public class CustomFieldTemplateNotFoundException : Exception
    {
        public CustomFieldTemplateNotFoundException(string strMessage)
            : base(strMessage)
        {
        }
    }

}
