using System;
using Privitix.Localization;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class LocalizationTests
	{
		public LocalizationTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A locale with no language, unit or time zone setting takes the defaults the program ships: the English
		/// language and the metric table from IIS\Resources\Languages, Etc/UTC from the zone info assembly. A distance
		/// and a speed come out in metric units named by the language; a UTC time keeps its value.
		/// </summary>
		[Fact]
		public void DefaultLocaleConvertsWithShippedResources()
		{
			Locale locale = LocaleFactory.CreateLocale(0, 0);

			Assert.Equal(Language.EnglishGUID, locale.Lang.GUID);
			Assert.Equal("metric", locale.Measurement.Name);
			Assert.Equal("Etc/UTC", locale.TimeZone.Name);
			Assert.Equal("1.50 km", locale.LocalizeValue("TRACK_DISTANCE", 1500.0, typeof(double), new FormatOptions()));
			Assert.Equal("36 km/h", locale.LocalizeValue("SIGNAL_SPEED", 10.0, typeof(double), new FormatOptions()));
			DateTime dtUtc = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
			Assert.Equal(dtUtc, locale.TimeZone.ToLocalTime(dtUtc));
			Assert.Equal(0.0, locale.TimeZone.GetUTCOffset(dtUtc));
		}
	}
}
