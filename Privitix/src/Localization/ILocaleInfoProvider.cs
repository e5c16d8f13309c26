using System;

namespace Privitix.Localization
{
    /// <summary>
    /// Provides the module name used for localization.
    /// </summary>
    public interface ILocaleInfoProvider
    {
        /// <summary>
        /// Module name used for localization.
        /// </summary>
        String ModuleName
        {
            get;
        }
    }
}
