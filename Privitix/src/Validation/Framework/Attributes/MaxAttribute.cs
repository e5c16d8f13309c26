/*
 * Declares the "max" rule with a double upper bound and an optional display message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class MaxAttribute : ValidationAttribute
    {
        public MaxAttribute(double max) : base("max", max)
        {
        }
        public MaxAttribute(double max, string message) : base("max", max, message)
        {

        }
    }
}
