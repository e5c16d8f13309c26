/*
 * Holds the string keys under which application settings are looked up, exposed as static fields
 * so callers share one spelling of each key.
 */
using System;
using System.Web;

namespace Privitix.Web.Application
{
    public class SettingsKeys
    {
        public readonly static String DEFAULT_MAP = "DEFAULT_MAP";
        public readonly static String URL_LOGOUT = "URL_LOGOUT";
        public readonly static String SCRIPT_COMPRESSION = "jsComp";
        public readonly static String GOOGLE_MAP_KEY = "gmapkey";
        
        [Obsolete("maptypes now use Script plugin system")]
        public readonly static String THIRD_PARTY_MAP_TYPE = "maptype";

        /// <summary>
        /// The field name and the key text differ, so stored settings must use
        /// "TRACK_POINTS_REFRESH_RATE", not "LIVE_DATA".
        /// </summary>
        public readonly static string LIVE_DATA = "TRACK_POINTS_REFRESH_RATE";
    }
}
