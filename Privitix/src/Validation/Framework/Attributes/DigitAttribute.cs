/*
 * Declares the "digit" rule. The flag defaults to true, and a non-empty message makes the JSON
 * pair carry params and message instead of the bare flag.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class DigitAttribute : ValidationAttribute
    {
        public DigitAttribute(bool isDigit) : base("digit", isDigit)
        {
        }
        public DigitAttribute() : this(true)
        {
        }

        public DigitAttribute(bool isDigit, string message) : base("digit", isDigit, message)
        {

        }

        public DigitAttribute(string message) : this(true, message)
        {

        }
    }
}
