/*
 * Contract for saving a UserTag, which returns a tag, and for removing one by ID.
 */
namespace WelmeRel.Online.Directory
{
    public interface IUserTagManager
    {
        Privitix.Directory.UserTag SaveUserTag(Privitix.Directory.UserTag userTag);
        void RemoveUserTag(int iUserTagID);
    }
}
