/*
 * Checks one property of a validatable object on the server while exposing a client-side rule as a
 * ClientKey/ClientValue pair. Check reads the property's serialized name and value by reflection
 * and passes both to the subclass's DoCheck. The protected helpers turn the raw value into a typed
 * one using the invariant culture, and each returns whether the conversion counts as valid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Privitix.Validation.Client
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ClientValidationAttribute : ValidationAttribute
    {
        public abstract string ClientKey { get; }

        public abstract object ClientValue { get; }

        /// <summary>
        /// Members that are not readable properties produce an empty list, so they can never fail
        /// validation.
        /// </summary>
        public override IEnumerable<ValidationError> Check(IValidatable validatable, MemberInfo mi, MemberInfo miParent)
        {
            System.Reflection.PropertyInfo pi = mi as PropertyInfo;
            if (null != pi && pi.CanRead)
            {
                string strKey = Serialization.Reflection.GetMemberName(pi);
                object oValue = pi.GetValue(validatable, null);
                return DoCheck(strKey, oValue, validatable);
            }
            return new List<ValidationError>();
        }

        public abstract IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable);

        public ClientValidationAttribute(string strKey) : base(strKey, Severity.Error)
        {
        }

        #region Validation Helpers

        /// <summary>
        /// strValue is always set, even when oValue is not a string; for example, 5 gives "5" and
        /// returns false.
        /// </summary>
        protected bool GetStringValue(object oValue, out string strValue)
        {
            strValue = Convert.ToString(oValue, CultureInfo.InvariantCulture);
            return oValue is string;
        }

        /// <summary>
        /// A null value becomes an empty string and fails to parse. NumberStyles.Any allows
        /// thousands separators and exponents, so "1,000" gives 1000.
        /// </summary>
        protected bool GetNumberValue(object oValue, out double dblValue)
        {
            return double.TryParse(Convert.ToString(oValue, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dblValue);
        }

        /// <summary>
        /// NumberStyles.Any allows a decimal point only when the fraction is zero, so "12.0" gives
        /// 12 but "12.5" fails.
        /// </summary>
        protected bool GetDigitValue(object oValue, out long iValue)
        {
            return long.TryParse(Convert.ToString(oValue, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out iValue);
        }

        /// <summary>
        /// Only a boxed bool counts; a string such as "true" returns false and leaves bValue false.
        /// </summary>
        protected bool GetBooleanValue(object oValue, out bool bValue)
        {
            bValue = oValue is bool ? Convert.ToBoolean(oValue, CultureInfo.InvariantCulture) : false;
            return oValue is bool;
        }

        /// <summary>
        /// Only a boxed DateTime counts; strings are not parsed and leave dtValue at
        /// DateTime.MinValue.
        /// </summary>
        protected bool GetDateTimeValue(object oValue, out DateTime dtValue)
        {
            dtValue = oValue is DateTime ? Convert.ToDateTime(oValue, CultureInfo.InvariantCulture) : DateTime.MinValue;
            return oValue is DateTime;
        }

        #endregion
    }
}
