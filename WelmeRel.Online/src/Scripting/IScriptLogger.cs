/*
 * Script logging contract that takes any object through log.
 */
namespace WelmeRel.Online.Scripting
{
    public interface IScriptLogger
    {
        void log(object oInfo);
    }
}
