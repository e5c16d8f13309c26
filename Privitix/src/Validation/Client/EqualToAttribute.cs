/*
 * Requires one property to match another: the client rule is "equalTo" with a "#"-prefixed
 * serialized name of the other property, and the server check compares the two property values on
 * the validated object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privitix.Validation.Client
{
    [Obsolete("Client side validation now found under Privitix.Validation.Framework")]
    public class EqualToAttribute : ClientValidationAttribute
    {
        private string m_strOther;
        private string m_strOtherResolved;

        /// <summary>
        /// typeOther is used only here, to resolve the other property's serialized name for
        /// ClientValue; DoCheck looks the property up on the validated object's runtime type
        /// instead.
        /// </summary>
        public EqualToAttribute(string strKey, Type typeOther, string strOther) : base(strKey)
        {
            m_strOther = strOther;

            //
            // Resolve path elements
            PropertyInfo pi = typeOther.GetProperty(Other);
            m_strOtherResolved = Serialization.Reflection.GetMemberName(pi);
        }

        public override string ClientKey
        {
            get
            {
                return "equalTo";
            }
        }

        public override object ClientValue
        {
            get
            {
                return "#" + m_strOtherResolved;
            }
        }

        protected string Other
        {
            get
            {
                return m_strOther;
            }
        }

        public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable)
        {
            Type type = validatable.GetType();
            PropertyInfo pi = type.GetProperty(Other);
            object oOther = pi.GetValue(validatable, null);
            // Two nulls count as equal. Otherwise the test uses the value's own Equals, so a boxed
            // int 5 and a long 5 do not match.
            if ((null == oValue && null != oOther)
                || (null != oValue && null == oOther)
                || (null != oValue && null != oOther && !oValue.Equals(oOther)))
            {
                yield return new ValidationError(Key, strKey);
            }
        }
    }
}
