/*
 * Obsolete bit flags that pick which client service scripts a page pulls in; each value is a
 * distinct power of two.
 */
namespace Privitix.Web
{
    using System;

    [Flags, Obsolete("Include Services/deps.ashx and use WelmeRel.require('ServiceName') instead")]
    public enum ServiceIncludes
    {
        /// <summary>
        /// None is a set bit, not zero, so checking for it needs a flag test rather than a
        /// comparison with zero.
        /// </summary>
        None = 0x1,
        TracksService = 0x2,
        DirectoryService = 0x4,
        SettingsService = 0x8,
        GeofenceService = 0x10,
        LocalizationService = 0x20,
        ClientTranslation = 0x40,
        MapService = 0x80,
        GeocoderService = 0x100,
        CommandService = 0x200,
        TerminalService = 0x400,
        DeployService = 0x800,
        WelmeRelService = 0x1000,
        Charts = 0x2000,
        TrackRecorderSettings = 0x4000,
        Javascript = 0x8000,
    }
}
