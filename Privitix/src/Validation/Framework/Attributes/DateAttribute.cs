/*
 * Declares the "date" rule. The flag defaults to true, and a non-empty message makes the JSON pair
 * carry params and message together.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class DateAttribute : ValidationAttribute
    {
        public DateAttribute(bool isDate) : base("date", isDate)
        {
        }
        public DateAttribute() : this(true)
        {
        }

        public DateAttribute(bool isDate, string message) : base("date", isDate, message)
        {

        }

        public DateAttribute(string message) : this(true, message)
        {

        }
    }
}
