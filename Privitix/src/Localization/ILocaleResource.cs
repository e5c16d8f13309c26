using System;

namespace Privitix.Localization
{
    /// <summary>
    /// This is a resource that is sent to the localeable layer.
    /// It contains information about what it contains 
    /// </summary>
    public interface ILocaleResource
    {
        /// <summary>
        /// Specifies if the cache should be turned off or on for the particular resource
        /// if it is a Custom Translation
        /// </summary>
        bool EnableCache
        {
            // Only applies to custom translations.
            get;
        }
        /// <summary>
        /// Internal resource name
        /// </summary>
        String Name
        {
            // The internal name and the display name are separate.
            get;
        }

        /// <summary>
        /// User friendly name
        /// </summary>
        String DisplayName
        {
            get;
        }
    }
}
