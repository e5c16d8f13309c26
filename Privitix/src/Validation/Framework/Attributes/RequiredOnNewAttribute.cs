/*
 * Declares the "requiredOnNew" rule. The flag defaults to true, and a non-empty message makes the
 * JSON pair carry params and message instead of the bare flag. The shown code applies no check for
 * newness.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class RequiredOnNewAttribute : ValidationAttribute
    {
        public RequiredOnNewAttribute(bool isRequired) : base("requiredOnNew", isRequired)
        {
        }
        public RequiredOnNewAttribute() : this(true)
        {
        }

        public RequiredOnNewAttribute(bool isRequired, string message) : base("requiredOnNew", isRequired, message)
        {

        }

        public RequiredOnNewAttribute(string message) : this(true, message)
        {

        }
    }
}
