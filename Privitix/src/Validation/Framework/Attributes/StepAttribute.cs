/*
 * Declares the "step" rule with an integer step size and an optional display message.
 */
namespace Privitix.Validation.Framework.Attributes
{
    public class StepAttribute : ValidationAttribute
    {

        public StepAttribute(int step) : base("step", step)
        {
        }

        public StepAttribute(int step, string message) : base("step", step, message)
        {

        }
    }
}
