/*
 * String keys under which settings such as language, file paths, time zone, culture, paper size
 * and logout interval are looked up; TimeZoneManager uses TIMEZONE at user, application and site
 * level.
 */
using System;

namespace Privitix.Localization
{
	public class SettingsKeys
	{
		public static readonly String MEASUREMENT_UNITS = "measurement_units";
		public static readonly String LANGUAGE = "LANG";
		public static readonly String LANGUAGE_FILES_VIRTUAL_PATH = "LANG_VPATH";
		public static readonly String LANGUAGE_FILES_RELATIVE_PATH = "LANG_RPATH";
		public static readonly String TIMEZONE = "TimeZone";

		public static readonly String CULTURE = "Culture";

		public static readonly String MAP_LANGUAGE = "MapLanguage";

		public static readonly String PAPER_SIZE = "PAPER_SIZE";

		public static readonly String AUTO_LOGOUT_INTERVAL = "AutoLogoutInterval";
	}
}
