/*
 * Comparison operators, numbered 0 to 5 starting at EQUAL.
 */
namespace WelmeRel.Online.Event
{
    public enum RelationalOperator
    {
        EQUAL = 0,
        NOT_EQUAL = 1,
        GREATER = 2,
        LESS = 3,
        GREATER_OR_EQUAL = 4,
        LESS_OR_EQUAL = 5
    }
}
