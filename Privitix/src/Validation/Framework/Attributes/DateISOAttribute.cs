/*
 * Declares the "dateISO" rule. The flag defaults to true, and a non-empty message makes the JSON
 * pair carry params and message instead of the bare flag.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class DateISOAttribute : ValidationAttribute
    {
        public DateISOAttribute(bool isDateISO) : base("dateISO", isDateISO)
        {
        }
        public DateISOAttribute() : this(true)
        {
        }

        public DateISOAttribute(bool isDateISO, string message) : base("dateISO", isDateISO, message)
        {

        }

        public DateISOAttribute(string message) : this(true, message)
        {

        }
    }
}
