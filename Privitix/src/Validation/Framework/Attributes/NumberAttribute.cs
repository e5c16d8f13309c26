/*
 * Declares the "number" rule. The flag defaults to true, and a non-empty message makes the JSON
 * pair carry params and message instead of the bare flag.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class NumberAttribute : ValidationAttribute
    {
        public NumberAttribute(bool isNumber) : base("number", isNumber)
        {
        }
        public NumberAttribute() : this(true)
        {
        }

        public NumberAttribute(bool isNumber, string message) : base("number", isNumber, message)
        {

        }

        public NumberAttribute(string message) : this(true, message)
        {

        }
    }
}
