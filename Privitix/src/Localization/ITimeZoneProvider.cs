using System;

namespace Privitix.Localization
{
    /// <summary>
    /// Provides Resources for this application
    /// </summary>
    public interface ITimeZoneProvider
    {
        /// <summary>
        /// Time zone by application, for the site, or by resource name.
        /// </summary>
        TimeZone GetApplicationResource(Int32 iApplicationID);
        TimeZone GetSiteResource();
        TimeZone GetResource(String strResourceName);
    }
}
