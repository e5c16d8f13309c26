using NLog;
using Privitix.Threading;

namespace Privitix.Directory
{
    /// <summary>
    /// SettingsCategory enumeration type, determining which settings
    /// are applicable types.
    /// </summary>
    public enum SettingsCategory
    {
        /// <summary>
        /// Registry settings.
        /// </summary>
        Registry,
        /// <summary>
        /// Map settings.
        /// </summary>
        Map
    }
}
