/*
 * Declares the "email" rule. The flag defaults to true, and a non-empty message makes the JSON
 * pair carry params and message instead of the bare flag.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class EmailAttribute : ValidationAttribute
    {
        public EmailAttribute(bool isEmail) : base("email", isEmail)
        {
        }
        public EmailAttribute() : this(true)
        {
        }

        public EmailAttribute(bool isEmail, string message) : base("email", isEmail, message)
        {

        }

        /// <summary>
        /// Passes true directly to the base, which has the same effect as chaining to this(true,
        /// message).
        /// </summary>
        public EmailAttribute(string message) : base("email", true, message)
        {

        }
    }
}
