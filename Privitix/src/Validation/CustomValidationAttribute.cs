/*
 * Runs a validation rule written as a method on the validated object. Check calls that method on
 * the object with no arguments and passes on each ValidationError it returns. A member that is not
 * a method gives no errors, and a method with any other return type only logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Text;

namespace Privitix.Validation
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CustomValidationAttribute : ValidationAttribute
    {
        #region Constructor
        /// <summary>
        /// Uses the key CustomValidation. Both constructors fix the severity at Error.
        /// </summary>
        public CustomValidationAttribute() : this("CustomValidation") { }
        #endregion

        #region NLog
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        public CustomValidationAttribute(string strKey) : base(strKey, Severity.Error)
        {
        }

        #endregion
        #region Check
        public override IEnumerable<ValidationError> Check(IValidatable validatable, MemberInfo mi, MemberInfo miParent)
        {
            if (mi is MethodInfo)
            {
                MethodInfo mif = (MethodInfo)mi;

                // The declared return type must be exactly IEnumerable<ValidationError>, so a
                // method declared to return List<ValidationError> fails this test and is only
                // logged.
                if (mif.ReturnType == typeof(IEnumerable<ValidationError>))
                {
                    // Check is an iterator, so this call runs only once the caller starts
                    // enumerating. A null result yields nothing.
                    Object result = mif.Invoke(validatable, null);
                    if (result is IEnumerable<ValidationError>)
                    {
                        using (var enu = (result as IEnumerable<ValidationError>).GetEnumerator())
                        {
                            while (enu.MoveNext())
                                yield return enu.Current;
                        }
                    }
                }
                else
                {
                    m_nlog.Warn("Custom Validation method {0}, must return {1}", mi.Name, typeof(IEnumerable<ValidationError>));
                }
            }
        }
        #endregion
    }
}
