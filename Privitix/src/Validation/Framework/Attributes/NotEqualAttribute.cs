/*
 * Declares the "notEqual" rule with any value the property must differ from, plus an optional
 * message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class NotEqualAttribute : ValidationAttribute
    {
        public NotEqualAttribute(object valueToNotEqual) : base("notEqual", valueToNotEqual)
        {
        }

        public NotEqualAttribute(object valueToNotEqual, string message) : base("notEqual", valueToNotEqual, message)
        {

        }
    }
}
