/*
 * Server-side validator that checks text against the type named in ValueType, accepting decimals
 * in the current session's locale or plain integers.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;

using Privitix.Directory;
using System.Security.Permissions;

namespace WelmeRel.WebControls
{
    public class LocalizedValueTypeValidator : CustomValidator
    {
        private string m_strValueType = null;

        /// <summary>
        /// Only "System.Double" and "System.Int32", the strings typeof gives, are tested; any other
        /// ValueType, including null, passes. Empty text fails for both types. Doubles are parsed
        /// with AllowDecimalPoint alone, so in a comma-decimal locale "3,5" passes while "-3,5"
        /// fails on its sign. Integers use the default style, so "-3" passes.
        /// </summary>
        protected override bool OnServerValidate(string value)
        {
            bool bEvaluatesTrue = true;
            if( ValueType == typeof(double).ToString() )
            {
                double n;
                if( string.IsNullOrEmpty( value ) || !double.TryParse( value, NumberStyles.AllowDecimalPoint, Session.CurrentSession.Locale.CultureInfo, out n ) )
                {
                    bEvaluatesTrue = false;
                }
            }
            if( ValueType == typeof(int).ToString() )
            {
                int n;
                if( string.IsNullOrEmpty( value ) || !int.TryParse( value, out n ) )
                {
                    bEvaluatesTrue = false;
                }
            }
            return bEvaluatesTrue;
        }

        /// <summary>
        /// Gets or sets the ValueType. Used for validation
        /// </summary>
        public string ValueType      
        {
            get
            {
                return m_strValueType; 
            }
            set
            {
                m_strValueType = value;
            }
        }
    }
}
