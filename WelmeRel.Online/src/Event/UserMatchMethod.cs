/*
 * Chooses whether users are matched by tags or by roles.
 */
namespace WelmeRel.Online.Event
{
    public enum UserMatchMethod
    {
        Tags = 0,
        Roles = 1
    }
}
