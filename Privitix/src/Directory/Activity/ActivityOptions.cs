/*
 * Activity kinds with fixed values: None 0, Login 1, Logout 2.
 */
namespace Privitix.Directory.Activity
{
    public enum ActivityOptions
    {
        None = 0,

        Login = 1,
        Logout = 2
    }
}
