namespace Privitix.Web.UI
{
    using System.Web;

    /// <summary>
    /// Settings control shown for a plugin, scoped to one application id.
    /// </summary>
    public interface IPluginSettingsControl : IUserControl
    {
        /// <summary>
        /// Method called on the plugin activator to be able to display it's own settings
        /// </summary>
        void InitControl(int appId);

        /// <summary>
        /// Method called on the plugin activator to be able to save it's own settings
        /// </summary>
        void Save(int appId);
    }
}
