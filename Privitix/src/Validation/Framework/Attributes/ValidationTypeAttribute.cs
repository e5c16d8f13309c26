using System;

namespace Privitix.Validation.Framework.Attributes
{
    /// <summary>
    /// an Enum attribute to construct specificValidation attributes, for getting the type.
    /// </summary>
    public class ValidationTypeAttribute : ValidationAttribute
    {
        /// <summary>
        /// The enum name lower-cased, e.g. Integer becomes "integer".
        /// </summary>
        public ValidationTypeAttribute(ValidationType validationType) : base("validationType", validationType.ToString().ToLower())
        {
        }

        public ValidationTypeAttribute(ValidationType validationType, string message) : base("validationType", validationType.ToString().ToLower(), message)
        {

        }

        /// <summary>
        /// describe validation className type.
        /// </summary>
        public enum ValidationType
        {
            Integer,
            Number,
            String,
            Boolean
        }
    }
}
