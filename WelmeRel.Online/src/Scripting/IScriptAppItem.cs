/*
 * Item tied to a script app through ScriptAppID, with an Update call.
 */
namespace WelmeRel.Online.Scripting
{
    public interface IScriptAppItem
    {
        int ScriptAppID { get; set; }
        void Update();
    }
}
