/*
 * Implements IDescribePropertiesWithValidation by forwarding each question to a delegate supplied
 * at construction. Callers choose which properties get validation entries, which types have their
 * properties described, and how path and type names are formatted, all without subclassing. The
 * four delegates and the separator character are fixed once the object is built.
 */
using System;
using System.Reflection;

namespace Privitix.Validation.Framework.PropertyDescription
{
    /// <summary>
    /// An implementation of the <c>IDescribePropertiesWithValidation</c> interface, for programmatically describing
    /// properties that should be validatable in the TypeDescription.
    /// </summary>
    public class ProgrammableValidatablePropertyDescriber : IDescribePropertiesWithValidation
    {
        /// <summary>
        /// Answers, for one property, whether its validation attributes should be turned into a
        /// description.
        /// </summary>
        public delegate bool ShouldBeValidatedFunc(PropertyInfo propertyInfo);

        /// <summary>
        /// Answers, for one type, whether its properties should be described at all.
        /// </summary>
        public delegate bool ShouldHaveValidationAttemptedFunc(Type type);

        /// <summary>
        /// Maps a raw property name to the path text written into a description.
        /// </summary>
        public delegate string FormatPathnameFunc(string pathname);

        /// <summary>
        /// Maps a type to the type text written into a description.
        /// </summary>
        public delegate string FormatTypeNameFunc(Type type);

        private readonly char _pathnameSeperatingCharacter;

        private readonly FormatPathnameFunc _formatPathnameFunc;
        private readonly FormatTypeNameFunc _formatTypeNameFunc;
        private readonly ShouldBeValidatedFunc _shouldBeValidatedFunc;
        private readonly ShouldHaveValidationAttemptedFunc _shouldHaveValidationAttemptedFunc;
        
        /// <summary>
        /// Arguments are stored without null checks, so a null delegate causes a
        /// NullReferenceException only when the member that forwards to it is called.
        /// </summary>
        public ProgrammableValidatablePropertyDescriber(ShouldBeValidatedFunc shouldBeValidatedFunc, ShouldHaveValidationAttemptedFunc shouldHaveValidationAttemptedFunc, FormatPathnameFunc formatPathnameFunc, FormatTypeNameFunc formatTypeNameFunc, char pathnameSeperatingCharacter)
        {
            _shouldBeValidatedFunc = shouldBeValidatedFunc;
            _shouldHaveValidationAttemptedFunc = shouldHaveValidationAttemptedFunc;
            _formatPathnameFunc = formatPathnameFunc;
            _formatTypeNameFunc = formatTypeNameFunc;
            _pathnameSeperatingCharacter = pathnameSeperatingCharacter;
        }


        public bool ShouldBeValidated(PropertyInfo propertyInfo)
        {
            return _shouldBeValidatedFunc.Invoke(propertyInfo);
        }
        
        public bool ShouldBeScannedForValidation(Type type)
        {
            return _shouldHaveValidationAttemptedFunc.Invoke(type);
        }

        public string FormatPathName(string pathname)
        {
            return _formatPathnameFunc.Invoke(pathname);
        }

        /// <summary>
        /// Returns the character given at construction; the class does not use it itself.
        /// </summary>
        public char PathnameSeperatingCharacter
        {
            get { return _pathnameSeperatingCharacter; }
        }

        public string FormatTypeName(Type type)
        {
            return _formatTypeNameFunc.Invoke(type);
        }
    }
}
