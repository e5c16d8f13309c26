/*
 * Declares the "min" rule with a double lower bound and an optional display message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class MinAttribute : ValidationAttribute
    {
        public MinAttribute(double min) : base("min", min)
        {
        }

        public MinAttribute(double min, string message) : base("min", min, message)
        {

        }
    }
}
