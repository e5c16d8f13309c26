/*
 * Arithmetic operators for expressions; NONE (0) means no operation.
 */
namespace WelmeRel.Online.Event
{
    public enum MathOperators
    {
        NONE = 0,
        ADD = 1,
        SUBTRACT = 2,
        MULTIPLY = 3,
        DIVIDE = 4
    }
}
