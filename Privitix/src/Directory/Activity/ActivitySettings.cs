/*
 * Holds the three timing values, in seconds, that ActivityCache uses: idle limit (1800), flush
 * interval (600) and ignore window (5). The static constructor sets these defaults first, then
 * overrides each one from site settings when a value is present.
 */
using System;

namespace Privitix.Directory.Activity
{
	public static class ActivitySettings
	{
		public static readonly int MAX_IDLE_TICK;
		public static readonly int FLUSH_TICK;
		public static readonly int IGNORE_TICK;	// increase total log count can be quite intensive.

		static ActivitySettings()
		{
			MAX_IDLE_TICK = 1800;
			FLUSH_TICK = 600;
			IGNORE_TICK = 5;

			// Any exception here, such as a stored value that is not a boxed Int32, ends the
			// lookup. Values already read stay, and the rest keep their defaults.
			try
			{
				SiteSettings siteSettings = SettingsManager.GetSiteSettings();
				object value = siteSettings.GetValue("ActivityMaxIdleTick");

				if (value != null)
				{
					MAX_IDLE_TICK = (Int32)value;
				}

				value = siteSettings.GetValue("ActivityFlushTick");

				if (value != null)
				{
					FLUSH_TICK = (Int32)value;
				}

				value = siteSettings.GetValue("ActivityIgnoreTick");

				if (value != null)
				{
					IGNORE_TICK = (Int32)value;
				}
			}
			catch (Exception)
			{ }
		}

	}
}
