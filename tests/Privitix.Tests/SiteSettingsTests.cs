using System;
using Jayrock.Json.Conversion;
using Privitix.Directory;
using Privitix.Geo.Geocoding;
using Privitix.Geo.Geocoding.Providers;
using Privitix.Reflection;
using Xunit;

namespace Privitix.Tests
{
	[Collection("Database")]
	public class SiteSettingsTests
	{
		/// <summary>
		/// A site setting written through the directory DAOs is read back by a fresh instance, and the settings'
		/// JSON export (what the web UI receives) carries it but never the secret keys.
		/// </summary>
		[Fact]
		public void SiteSettingWrittenIsReadBackAndExportedWithoutSecrets()
		{
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace("unittest");
			settings.SetValue("MaxUsers", 42, "test value", true);
			settings.SetValue("AES_KEY", "secret-key");
			settings.Update();

			SiteSettings reread = new SiteSettings();
			reread.LoadByNamespace("unittest");
			Assert.Equal(42, Convert.ToInt32(reread.GetValue("MaxUsers")));
			Assert.Equal("secret-key", reread.GetValue("AES_KEY"));

			string strJson = JsonConvert.ExportToString(reread);
			Assert.Contains("MaxUsers", strJson);
			Assert.Contains("42", strJson);
			Assert.DoesNotContain("secret-key", strJson);
		}

		/// <summary>
		/// Two instances load the same setting and write it one after the other: the later write is stored
		/// (the DAOs' default concurrency is LastUpdateWins).
		/// </summary>
		[Fact]
		public void LaterWriteOfTheSameSettingWins()
		{
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace("unittest.lastwins");
			settings.SetValue("Interval", 1);
			settings.Update();

			SiteSettings first = new SiteSettings();
			first.LoadByNamespace("unittest.lastwins");
			SiteSettings second = new SiteSettings();
			second.LoadByNamespace("unittest.lastwins");
			first.SetValue("Interval", "two");
			first.Update();
			second.SetValue("Interval", 3);
			second.Update();

			SiteSettings reread = new SiteSettings();
			reread.LoadByNamespace("unittest.lastwins");
			Assert.Equal("3", Convert.ToString(reread.GetValue("Interval")));
		}

		/// <summary>
		/// A group's stored referrer site is removed but not yet saved: the group's referrer list, which still counts it,
		/// gives its URI at its index.
		/// </summary>
		[Fact]
		public void ReferrerRemovedBeforeSavingIsStillIndexed()
		{
			GroupReferrers referrers = new GroupReferrers();
			referrers.LoadByGroupId(7);
			referrers.AddAllowedRefererSite(new Uri("http://signup.example/"));
			referrers.Update();

			GroupReferrers reread = new GroupReferrers();
			reread.LoadByGroupId(7);
			reread.RemoveAllowedReferrerSite(new Uri("http://signup.example/"));
			Assert.Equal(1, reread.Count);
			Assert.Equal(new Uri("http://signup.example/"), reread[0]);
		}

		/// <summary>
		/// A geocoder saved with a provider built in code (its registered type not yet looked up) stores the
		/// provider's URL.
		/// </summary>
		[Fact]
		public void ProviderBuiltInCodeIsStoredWithItsUrl()
		{
			TypeCollection types = new TypeCollection();
			types.Load();
			types.AddTypeInfo(new LoadableType(typeof(CacheGeocoderProvider).Assembly.GetName().Name, typeof(CacheGeocoderProvider).FullName,
				"Cache", typeof(GeocoderProvider).FullName, "Geocoder provider", "1.0.0.0"));
			types.Update();

			GeocoderWriter geocoder = new GeocoderWriter();
			geocoder.Name = "unittest.cached";
			CacheGeocoderProvider provider = new CacheGeocoderProvider();
			provider.Url = "http://geo.example/";
			geocoder.Providers.Add(provider);
			geocoder.Update();

			Assert.Equal("http://geo.example/", TestDatabase.Scalar("SELECT provider_url FROM geocoder_provider WHERE geocoder_id = " + geocoder.ID));
		}
	}
}
