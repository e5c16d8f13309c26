/*
 * Delegate type for handlers that receive a message string and return nothing.
 */
namespace WelmeRel.Online.Event
{
    public delegate void DirtyHandler(string strMessage);
}
