/*
 * Script app that exposes a State string that can be read and written.
 */
namespace WelmeRel.Online.Scripting
{
    public interface ILockedScriptApp
    {
        string State { get; set; }
    }
}
