/*
 * Collects validation rules by reflection and runs them. GetAttributeMembers walks the public
 * instance properties and methods of the object's type and descends into properties whose type
 * implements IValidatable. It records each ValidationAttribute found, together with its member,
 * the property it was reached through and the object that owns it. Validate calls Check on each
 * record, optionally only for the listed keys. Both Validate methods are iterators, so the walk
 * and the checks run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Localization;
using Privitix.Functional.Linq;

namespace Privitix.Validation
{
    public class Validator
    {
        #region NLog
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion
        #region Validate
        /// <summary>
        /// Errors come grouped by key, in the order of Keys. The member walk is repeated once per
        /// key, and a key listed twice yields its errors twice.
        /// </summary>
        public IEnumerable<ValidationError> Validate(IValidatable validatable, IEnumerable<String> Keys)
        {
            foreach (String strKey in Keys)
            {
                foreach (var error in m_Validate(validatable, strKey))
                    yield return error;
            }
        }

        public IEnumerable<ValidationError> Validate(IValidatable validatable)
        {
            foreach (ValidatorMemberInfo memberInfo in GetAttributeMembers(validatable))
            {

                foreach (var error in memberInfo.ValidationAttribute.Check(memberInfo.Validatable, memberInfo.MemberInfo, memberInfo.ParentMemberInfo))
                {
                    m_nlog.Info("Ctrl {0} not valid. Error {1}", validatable, error);
                    yield return error;
                }
            }
        }

        IEnumerable<ValidationError> m_Validate(IValidatable validatable, string strKey)
        {
            foreach (ValidatorMemberInfo memberInfo in GetAttributeMembers(validatable))
            {
                // Keys match ignoring case under the invariant culture, so CustomValidation and
                // customvalidation select the same rules.
                if (memberInfo.ValidationAttribute.Key.Equals(strKey, StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var error in memberInfo.ValidationAttribute.Check(memberInfo.Validatable, memberInfo.MemberInfo, memberInfo.ParentMemberInfo))
                    {
                        m_nlog.Info("Ctrl {0} not valid. Error {1}", validatable, error);
                        yield return error;
                    }
                }
            }
        }
        #endregion
        #region GetAttributeMembers
        protected class ValidatorMemberInfo
        {
            public ValidatorMemberInfo(ValidationAttribute attr, MemberInfo mi, MemberInfo miParent, IValidatable validatable)
            {
                ValidationAttribute = attr;
                MemberInfo = mi;
                ParentMemberInfo = miParent;
                Validatable = validatable;
            }

            public ValidationAttribute ValidationAttribute { get; set; }
            public MemberInfo MemberInfo { get; set; }
            public MemberInfo ParentMemberInfo { get; set; }
            public IValidatable Validatable { get; set; }
        }


        /// <summary>
        /// State of a single walk: the members found so far and the IValidatable types on the
        /// current descent path. GetAttributeMembers replaces both before each walk.
        /// </summary>
        private List<ValidatorMemberInfo> m_memberInfo;
        private HashSet<Type> m_typePath;
        protected virtual List<ValidatorMemberInfo> GetAttributeMembers(IValidatable validatable)
        {
            m_memberInfo = new List<ValidatorMemberInfo>();
            m_typePath = new HashSet<Type>();
            // The root is walked by its runtime type, so validatable must not be null.
            m_GetMembers(validatable.GetType(), null, validatable);
            return m_memberInfo;
        }

        /// <summary>
        /// A property whose type implements IValidatable is descended into instead of having its
        /// own attributes collected. Nested objects are walked by the property's declared type, so
        /// members added only by a subclass of that type are not found.
        /// </summary>
        private void m_GetMembers(Type type, MemberInfo miParent, IValidatable validatable)
        {
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (typeof(IValidatable).IsAssignableFrom(pi.PropertyType))
                {
                    if (pi.CanRead && m_typePath.Add(pi.PropertyType))
                    {
                        // A null nested object is still traversed by its declared type. Its rules
                        // then receive a null validatable. A type already being traversed higher
                        // up is not entered again, so cycles between types end there.
                        m_GetMembers(pi.PropertyType, pi, validatable == null ? null : (IValidatable)pi.GetValue(validatable, null));
                        // Removing the type after the descent lets sibling properties of the same
                        // type each be walked: if A has two properties of type B, both are
                        // entered.
                        m_typePath.Remove(pi.PropertyType);
                    }
                }
                else
                {
                    // Attributes inherited from base declarations count too. miParent is only the
                    // immediate enclosing property, not the whole path from the root.
                    foreach (ValidationAttribute attr in pi.GetCustomAttributes(typeof(ValidationAttribute), true))
                    {
                        m_memberInfo.Add(new ValidatorMemberInfo(attr, pi, miParent, validatable));
                    }

                }
            }

            // Methods are collected after properties, so an object's method rules are checked
            // after its property rules and after the rules of its nested objects.
            foreach (MethodInfo mi in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                foreach (ValidationAttribute attr in mi.GetCustomAttributes(typeof(ValidationAttribute), true))
                {
                    m_memberInfo.Add(new ValidatorMemberInfo(attr, mi, miParent, validatable));
                }
            }



        }
        #endregion

    }
}
