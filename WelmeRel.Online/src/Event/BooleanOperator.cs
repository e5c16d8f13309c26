/*
 * Boolean connective for expressions; NONE (0) means no connective.
 */
namespace WelmeRel.Online.Event
{
    public enum BooleanOperator
    {
        NONE = 0,
        AND = 1,
        OR = 2
    }
}
