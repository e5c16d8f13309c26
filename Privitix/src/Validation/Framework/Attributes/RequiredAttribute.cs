/*
 * Declares the "required" rule. The flag defaults to true, and a non-empty message makes the JSON
 * pair carry params and message instead of the bare flag, for example ("required", {params: true,
 * message}).
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class RequiredAttribute : ValidationAttribute
    {
        public RequiredAttribute(bool isRequired) : base("required", isRequired)
        {
        }
        public RequiredAttribute() : this(true)
        {
        }

        public RequiredAttribute(bool isRequired, string message) : base("required", isRequired, message)
        {

        }

        public RequiredAttribute(string message) : this(true, message)
        {

        }
    }
}
