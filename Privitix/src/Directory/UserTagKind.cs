/*
 * Kinds of user tag: Normal, Me or All, numbered 0 to 2.
 */
namespace Privitix.Directory
{
    public enum UserTagKind
    {
        Normal,
        Me,
        All
    }
}
