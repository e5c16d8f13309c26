/*
 * Declares the "maxLength" rule with an integer limit and an optional display message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class MaxLength : ValidationAttribute
    {
        public MaxLength(int maxLength) : base("maxLength", maxLength)
        {
        }

        public MaxLength(int maxLength, string message) : base("maxLength", maxLength, message)
        {

        }
    }
}
