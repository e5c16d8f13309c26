/*
 * Privilege outcome with positional values: Deny is 0, Allow is 1.
 */
namespace Privitix.Directory.Security
{
    public enum PrivilegeKind
    {
        Deny,
        Allow
    }
}
