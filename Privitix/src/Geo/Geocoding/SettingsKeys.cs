using System;

namespace Privitix.Geo.Geocoding
{
    /// <summary>
    /// Key names of the geocoding settings: DEFAULT_GEOCODER is a site setting in the server
    /// namespace (the id of the default geocoder); the others are property items of an
    /// application or of the site.
    /// </summary>
    public class SettingsKeys
    {
        public static readonly String DEFAULT_GEOCODER = "DEFAULT_GEOCODER";

        public static readonly String GEOCODER_ADDRESS_FORMAT_TEMPLATE = "GEOCODER_ADDRESS_FORMAT_TEMPLATE";

        public static readonly String GEOCODER_LANGUAGE_KEY = "GEOCODER_LANGUAGE_KEY";
    }
}
