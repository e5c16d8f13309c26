/*
 * Note categories; the writers store the member name, such as User, not its number.
 */
namespace WelmeRel.Notes.Directory
{
    public enum NoteType
    {
        User = 1
    }
}
