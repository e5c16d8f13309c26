/*
 * Declares the "equal" rule with any value to match, optionally paired with a display message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class EqualAttribute : ValidationAttribute
    {
        public EqualAttribute(object valueToEqual) : base("equal", valueToEqual)
        {
        }

        public EqualAttribute(object valueToEqual, string message) : base("equal", valueToEqual, message)
        {

        }
    }
}
