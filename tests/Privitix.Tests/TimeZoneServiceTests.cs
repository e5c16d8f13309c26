using System;
using Privitix.Localization.Service.json;
using Xunit;
using TimeZone = Privitix.Localization.TimeZone;

namespace Privitix.Tests
{
	public class TimeZoneServiceTests
	{
		/// <summary>
		/// Time zones (027/008): the Locale service's time zone, read from the zone data embedded in the ZoneInfo assembly,
		/// converts UTC to local time and back with its daylight-saving rules; a zone that the data lacks is absent.
		/// </summary>
		[Fact]
		public void TimeZoneOfTheLocaleServiceConvertsAsTheZoneDataSays()
		{
			TimeZone stockholm = (TimeZone)new Locale().GetTimeZone("Europe/Stockholm").ObjSerialize;
			Assert.Equal(new DateTime(2024, 1, 15, 13, 0, 0), stockholm.ToLocalTime(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc)));
			Assert.Equal(new DateTime(2024, 7, 15, 14, 0, 0), stockholm.ToLocalTime(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)));
			TimeZone newYork = (TimeZone)new Locale().GetTimeZone("America/New_York").ObjSerialize;
			Assert.Equal(new DateTime(2024, 7, 15, 12, 0, 0), newYork.ToUniversalTime(new DateTime(2024, 7, 15, 8, 0, 0)));
			Assert.Null(new Locale().GetTimeZone("Nowhere/Atlantis").ObjSerialize);
		}
	}
}
