/*
 * Base for validation rules placed as attributes. Key and severity are fixed at construction and
 * cannot be changed afterwards, and each subclass supplies Check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privitix.Validation
{
    public abstract class ValidationAttribute : Attribute
    {
        #region Constructor
        public ValidationAttribute(string strKey, Severity severity)
        {
            m_strKey = strKey;
            m_severity = severity;
        }
        #endregion

        #region Key
        /// <summary>
        /// Validator.Validate with a list of keys selects rules by this value, ignoring case.
        /// </summary>
        private string m_strKey;
        public string Key
        {
            get
            {
                return m_strKey;
            }
        }
        #endregion

        #region Severity
        private Severity m_severity;
        public Severity Severity
        {
            get
            {
                return m_severity;
            }
        }
#endregion

        #region Check
        /// <summary>
        /// validatable owns mi and is null when a nested object is unset. miParent is the property
        /// through which that object was reached, or null at the top level.
        /// </summary>
        public abstract IEnumerable<ValidationError> Check(IValidatable validatable, MemberInfo mi, MemberInfo miParent);
        #endregion
    }
}
