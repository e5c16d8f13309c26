/*
 * Kinds of role tag: Normal (0) or Master (1).
 */
namespace Privitix.Directory.Security
{
    public enum RoleTagKind
    {
        Normal,
        Master
    };
}
