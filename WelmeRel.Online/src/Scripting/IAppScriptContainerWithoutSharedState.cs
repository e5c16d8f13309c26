using Privitix.Scripting;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// An application script that runs without the script app's shared state: ScriptEvaluator
    /// exposes no "app" object to it (so its runs neither lock nor write the app state).
    /// </summary>
    public interface IAppScriptContainerWithoutSharedState : IAppScriptContainer
    {
    }
}
