/*
 * Builds Locale objects that bundle a language, a measurement table, a time zone and a
 * CultureInfo, each picked for a user, an application or the whole site. The three resources come
 * from LanguageManager, MeasurementManager and TimeZoneManager, which fall back from user to
 * application to site. The culture comes from the "Culture" setting, searched in the same order
 * and defaulting to the invariant culture. Locales built for a user ID above zero are cached in a
 * static table, which ClearCache and ClearUserCache empty when resource settings change.
 * ClearResourceCaches and Clear reset the managers' file caches and the settings caches.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Web;

using Privitix.Directory;
using Privitix.Configuration;
using Privitix.Threading;
using Privitix.Nmea.Command;

namespace Privitix.Localization
{
	/// <summary>
	/// All locale creation is static; the instance members Clear and Remove exist only to satisfy
	/// ICache.
	/// </summary>
	public class LocaleFactory : ICache
	{
        // The resource path is loaded once per appdomain
        private static string _LanguagePath = ServerConfiguration.LanguagesAbsolutePath;

        /// <summary>
        /// The "as string" cast turns a missing or non-string setting into null, so the hard-coded
        /// virtual path is used in either case.
        /// </summary>
        [Obsolete( "2012-05-11 Use Privitix.Configuration instead or LocaleFactoryWithout path to use default" )]
        public static string ResourceDirectoryVirtualPath { get { string path = SettingsManager.GetSiteSettings().GetValue(SettingsKeys.LANGUAGE_FILES_VIRTUAL_PATH) as string; return path != null ? path : "~/Resources/Languages"; } }

        [Obsolete( "2012-05-11 Use Privitix.Configuration instead or LocaleFactoryWithout path to use default" )]
        public static string ResourceDirectoryRelativePath { get { string path = SettingsManager.GetSiteSettings().GetValue(SettingsKeys.LANGUAGE_FILES_RELATIVE_PATH) as string; return path != null ? path : @"..\IIS\Resources\Languages"; } }       

        /// <summary>
        /// Path.GetFullPath resolves ".." segments, so the default @"..\IIS\Resources\Languages"
        /// points to a sibling folder of the app domain's base directory.
        /// </summary>
        [Obsolete("2012-05-11 Use Privitix.Configuration instead or LocaleFactoryWithout path to use default")]
        public static string MakeAbsoluteRelativeExecutionContext( string strRelativePath )
        {
            return Path.GetFullPath( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, strRelativePath ) );
        }

		/// <summary>
		/// Maps a boxed int user ID to that user's Locale; only IDs above zero are ever stored, and
		/// it is locked on write and clear.
		/// </summary>
		private static Hashtable _htUserLocales = new Hashtable();

        ///<summary>
        /// Creation of own locale..
        ///</summary> 
		public static Locale CreateLocale( Application application, User user, string strLangPath )
		{
			// A null application or user becomes 0, which the overload below treats as "none":
			// there is no cache lookup and that level of the culture search is skipped.
			return CreateLocale( application == null ? 0 : application.ID, user == null ? 0 : user.ID, strLangPath );
		}

		public static Locale CreateLocale( int iApplicationID, int iUserID )
		{
			return CreateLocale( iApplicationID, iUserID, _LanguagePath );
		}

		public static void ClearCache()
		{
			// Clears every cached user locale, so each user's next CreateLocale rebuilds from
			// current settings.
			using( TimedLock timedLock = TimedLock.Lock( _htUserLocales ) )
			{
				_htUserLocales.Clear();
			}
		}

		public static void ClearUserCache( int iUser )
		{
			using( TimedLock timedLock = TimedLock.Lock( _htUserLocales ) )
			{
				_htUserLocales.Remove( iUser );
			}
		}

		/// <summary>
		/// A cache hit returns before the application ID and path are looked at, so user 7 asking
		/// first with application 3 and then with application 5 gets the same Locale until the
		/// cache entry is cleared.
		/// </summary>
		public static Locale CreateLocale( int iApplicationID, int iUserID, string strLangPath )
		{
			if ( iUserID > 0 )
			{
				Locale locTmp = _htUserLocales[ iUserID ] as Locale;
				if ( locTmp != null )
				{
					return locTmp;
				}
			}

			// These will throw an exception if no applicationable items are found
			LanguageManager langMan = new LanguageManager( strLangPath );
			// GetUserResource falls back to the application resource and then to the site resource
			// when the user has no valid setting.
			Language lang = langMan.GetUserResource( iUserID, iApplicationID );

			MeasurementManager measureMan = new MeasurementManager( strLangPath );
			MeasurementTable measure = measureMan.GetUserResource( iUserID, iApplicationID );

			TimeZoneManager timeZoneMan = new TimeZoneManager();
			TimeZone timeZone = timeZoneMan.GetUserResource( iUserID, iApplicationID );

			// Get Culture by settings & app & user

			CultureInfo culture = CultureInfo.InvariantCulture;
			// CultureInfo.GetCultureInfo throws CultureNotFoundException, an ArgumentException,
			// for an unknown name; catching it keeps the invariant culture.
			try
			{
				// 1st user...
				string strCulture = null;
				// User settings are read only for a real user; user ID 0 goes straight to the
				// application and site levels.
				if( iUserID > 0 )
				{
					UserSettings settings = SettingsManager.GetUserSettings(iUserID);
					strCulture = settings.GetValue( "Culture" ) as string;
				}

				// 2nd application...
				if( String.IsNullOrEmpty( strCulture ) && iApplicationID > 0 )
				{
					ApplicationSettings settings = SettingsManager.GetApplicationSettings(iApplicationID);
					strCulture = settings.GetValue( "Culture" ) as string;
				}

				// 3rd site..
				if( String.IsNullOrEmpty( strCulture ) )
				{
					SiteSettings settings = SettingsManager.GetSiteSettings();
					strCulture = settings.GetValue( "Culture" ) as string;
				}
				
				// found something either by user, application, site.. create the culture info...
				if( !String.IsNullOrEmpty( strCulture ) )
				{
					// GetCultureInfo returns a cached, read-only instance, so the Locale shares it
					// with other callers.
					culture = CultureInfo.GetCultureInfo( strCulture );
				}
			}
			catch( ArgumentException ) { }               

            Locale newLocale = new Locale(lang, measure, timeZone, culture);

			if ( iUserID > 0 )
			{
				// The lock is held only for the store; if two threads build a locale for the same
				// user at once, the later store replaces the earlier one.
				using( TimedLock.Lock( _htUserLocales, "CreateLocale" ) )
				{
					_htUserLocales[ iUserID ] = newLocale;
				}
			}
			
			return newLocale;
		}

		//These methods mimic those above
		public static Locale CreateLocale( Application application, string strLangPath )
		{
			return CreateLocale( application == null ? 0 : application.ID, strLangPath );
		}

		public static Locale CreateLocale( int iApplicationID )
		{
			return CreateLocale( iApplicationID, _LanguagePath );
		}

		/// <summary>
		/// The application-only variant never reads or fills the user cache, so each call builds a
		/// new Locale; the application settings are read even when the ID is 0.
		/// </summary>
		public static Locale CreateLocale( int iApplicationID, string strLangPath )
		{

			LanguageManager langMan = new LanguageManager(strLangPath);
			Language lang = langMan.GetApplicationResource(iApplicationID);

			MeasurementManager measureMan = new MeasurementManager(strLangPath);
			MeasurementTable measure = measureMan.GetApplicationResource(iApplicationID);

			TimeZoneManager timeZoneMan = new TimeZoneManager();
			TimeZone timeZone = timeZoneMan.GetApplicationResource( iApplicationID );

			// Get Culture by settings & app & user
			CultureInfo culture = CultureInfo.InvariantCulture;
			try
			{
				// 1st application...
				string strCulture = SettingsManager.GetApplicationSettings(iApplicationID).GetValue( "Culture" ) as string;

				// 2nd site..
				if( String.IsNullOrEmpty( strCulture ) )
				{
					SiteSettings settings = SettingsManager.GetSiteSettings();
					strCulture = settings.GetValue( "Culture" ) as string;
				}
				
				// found something either by user, application, site.. create the culture info...
				if( !String.IsNullOrEmpty( strCulture ) )
				{
					culture = CultureInfo.GetCultureInfo( strCulture );
				}
			}
			catch( ArgumentException ) { }               

			return new Locale( lang, measure, timeZone, culture );
		}

		public static Locale CreateLocale()
		{
			return CreateLocale( _LanguagePath );
		}

		/// <summary>
		/// Site-level locale, using only site settings for both the resources and the culture.
		/// </summary>
		public static Locale CreateLocale( string strLangPath )
		{
			LanguageManager langMan = new LanguageManager(strLangPath);
			Language lang = langMan.GetSiteResource();

			MeasurementManager measureMan = new MeasurementManager(strLangPath);
			MeasurementTable measure = measureMan.GetSiteResource();
			
			TimeZoneManager timeZoneMan = new TimeZoneManager();
			TimeZone timeZone = timeZoneMan.GetSiteResource();

			// Get Culture by settings & app & user
			CultureInfo culture = CultureInfo.InvariantCulture;
			try
			{
				// 1st site..
				SiteSettings settings = SettingsManager.GetSiteSettings();
				string strCulture = settings.GetValue( "Culture" ) as string;
			
				// found something either by user, application, site.. create the culture info...
				if( !String.IsNullOrEmpty( strCulture ) )
				{
					culture = CultureInfo.GetCultureInfo( strCulture );
				}
			}
			catch( ArgumentException ) { }               

			return new Locale( lang, measure, timeZone, culture );
		}

        /// <summary>
        /// Each manager's cache is static per manager type, so a throwaway instance with an empty
        /// path can clear it; passing true also sends the clear to mirrored servers.
        /// </summary>
        public static void ClearResourceCaches()
        {
            TimeZoneManager timeZoneMan = new TimeZoneManager();
            timeZoneMan.ClearResourceCache( true );

            MeasurementManager measureMan = new MeasurementManager("");
            measureMan.ClearResourceCache( true );

            LanguageManager langMan = new LanguageManager("");            
            langMan.ClearResourceCache( true );

			// Settings caches are reset too, because the resource names and cultures above are
			// read from those settings.
			SettingsManager.ResetAllCaches();
        }

		/// <summary>
		/// Same as ClearResourceCaches but local only, because it passes false and nothing is
		/// propagated to mirrors.
		/// </summary>
		public void Clear()
		{
			TimeZoneManager timeZoneMan = new TimeZoneManager();
			timeZoneMan.ClearResourceCache( false );

			MeasurementManager measureMan = new MeasurementManager("");
			measureMan.ClearResourceCache( false );

			LanguageManager langMan = new LanguageManager("");
			langMan.ClearResourceCache( false );
			
			SettingsManager.ResetAllCaches();
		}

		public void Remove( string strKey )
		{
			throw new NotSupportedException( "Not implemented" );
		}
	}
}
