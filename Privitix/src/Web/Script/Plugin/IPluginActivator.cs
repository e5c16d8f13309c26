/*
 * Loadable plugin activators get the role tag writer and plugin bag when their plugin is enabled
 * or disabled.
 */
namespace Privitix.Web.Script.Plugin
{
    using Directory.Security;
    using Privitix.Reflection;

    public interface IPluginActivator : ILoadable
    {
        void OnEnable(RoleTagWriter rtw, ScriptPluginBag pluginBag);
        void OnDisable(RoleTagWriter rtw, ScriptPluginBag pluginBag);
    }

    public interface IRoleProvidingPluginActivator : IPluginActivator
    {
        /// <summary>
        /// Role names this activator supplies by default.
        /// </summary>
        string[] DefaultRoleNames { get; }
    }
}
