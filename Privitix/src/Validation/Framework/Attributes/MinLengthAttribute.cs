/*
 * Declares the "minLength" rule with an integer length limit and an optional display message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class MinLengthAttribute : ValidationAttribute
    {
        public MinLengthAttribute(int minLength) : base("minLength", minLength)
        {
        }

        public MinLengthAttribute(int minLength, string message) : base("minLength", minLength, message)
        {

        }
    }
}
