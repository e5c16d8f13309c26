/*
 * Checks one readable property of the validated object against a null rule and against minimum and
 * maximum element counts, all set as named attribute arguments. Check reads the value once. It
 * then either reports a null value when NotNull is set, or runs the MinLength and MaxLength counts
 * on values that are IEnumerable, so a string is measured in characters. Each breach yields a
 * ValidationError whose message is the attribute's Key and whose severity is the attribute's. A
 * member that is not a property is only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Text;
using Privitix.Localization;

namespace Privitix.Validation
{
    /// <summary>
    /// AllowMultiple lets one property carry several of these attributes, each with its own key and
    /// limits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PropertyValidationAttribute : ValidationAttribute
    {
        #region Constructor
        public PropertyValidationAttribute(string strKey, Severity severity) : base(strKey, severity) { }
        #endregion

        #region NLog
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region NotNull
        private bool m_bNotNull = false;
        public bool NotNull
        {
            get
            {
                return m_bNotNull;
            }
            set
            {
                m_bNotNull = value;
            }
        }
        #endregion
        #region MaxLength
        /// <summary>
        /// -1 means no upper limit. Any other value, including 0, is enforced.
        /// </summary>
        private int m_iMaxLength = -1;
        public int MaxLength
        {
            get
            {
                return m_iMaxLength;
            }
            set
            {
                m_iMaxLength = value;
            }
        }
        #endregion
        #region MinLength
        /// <summary>
        /// -1 means no lower limit.
        /// </summary>
        private int m_iMinLength = -1;
        public int MinLength
        {
            get
            {
                return m_iMinLength;
            }
            set
            {
                m_iMinLength = value;
            }
        }
        #endregion

        #region Check
        public override IEnumerable<ValidationError> Check(IValidatable validatable, MemberInfo mi, MemberInfo miParent)
        {
            if (mi is PropertyInfo)
            {
                PropertyInfo pi = (PropertyInfo)mi;
                // A property without a getter yields no errors and logs no warning.
                if (pi.CanRead)
                {
                    Object Value = pi.GetValue(validatable, null);
                    // A null value with NotNull set gives exactly this one error and skips the
                    // length checks. A null value without NotNull passes every check, since null
                    // is not IEnumerable.
                    if (NotNull && Value == null)
                    {
                        yield return new ValidationError(Key, Severity);
                    }
                    else
                    {
                        if (MinLength != -1)
                        {
                            if (Value == null && NotNull)
                            {
                                yield return new ValidationError(Key, Severity);
                            }
                            else if (Value is IEnumerable)
                            {
                                IEnumerable CollectionValue = Value as IEnumerable;
                                int iCount = 0;
                                var CollectionEnumerator = CollectionValue.GetEnumerator();
                                while (CollectionEnumerator.MoveNext())
                                {
                                    // The post-increment stops counting once the minimum is surely
                                    // met: with MinLength 2 and five items, iCount reaches 4 on
                                    // the fourth item and the loop breaks.
                                    if (iCount++ > MinLength)
                                    {
                                        break;
                                    }
                                }

                                // With MinLength 2, an empty collection ends with iCount 0 and
                                // fails here. Values that are not IEnumerable, such as an int, are
                                // never length-checked.
                                if (iCount < MinLength)
                                {
                                    yield return new ValidationError(Key, Severity);
                                }
                            }
                        }

                        if (MaxLength != -1)
                        {
                            if (Value == null && NotNull)
                            {
                                yield return new ValidationError(Key, Severity);
                            }
                            else if (Value is IEnumerable)
                            {
                                IEnumerable CollectionValue = Value as IEnumerable;
                                var CollectionEnumerator = CollectionValue.GetEnumerator();
                                int iCount = 0;
                                while (CollectionEnumerator.MoveNext())
                                {
                                    // The pre-increment keeps iCount equal to the number of items
                                    // seen, so with MaxLength 3 the fourth item fails. At most one
                                    // error is yielded, and the remaining items are not
                                    // enumerated.
                                    if (++iCount > MaxLength)
                                    {
                                        yield return new ValidationError(Key, Severity);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                m_nlog.Warn("PropertyValidatorAttribute got MemberInfo {0}. Expected PropertyInfo", mi);
            }
        }
        #endregion
    }
}
