/*
 * Exposes a single fixed version string through a static read-only field.
 */
using System;

namespace Privitix.Localization.ZoneInfo
{
	public class ZoneInfoDatabaseVersion
	{
		public static readonly string Version = "2016d";
	}
}
