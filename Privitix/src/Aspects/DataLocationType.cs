/*
 * Names where a piece of data sits: a property, a parameter or a return value.
 */
namespace Privitix.Aspects
{
    public enum DataLocationType
    {
        Property,
        Parameter,
        ReturnValue
    }
}
