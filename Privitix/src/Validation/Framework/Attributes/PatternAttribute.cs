/*
 * Declares the "pattern" rule. Building a Regex first makes an invalid pattern throw
 * ArgumentException when the attribute is created; ToString then returns the pattern text.
 */
using System.Text.RegularExpressions;

namespace Privitix.Validation.Framework.Attributes
{
    public class PatternAttribute : ValidationAttribute
    {
        public PatternAttribute(string regularExpression) : base("pattern", new Regex(regularExpression).ToString())
        {
        }

        public PatternAttribute(string regularExpression, string message) : base("pattern", new Regex(regularExpression).ToString(), message)
        {

        }
    }
}
