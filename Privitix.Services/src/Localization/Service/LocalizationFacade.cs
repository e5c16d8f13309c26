/*
 * Exposes localization operations for languages, measurement tables, time zones, and geocoder
 * language keys and address format templates at site, application and user scope. Calls that act
 * for a user or application first resolve a Session from the application ID through GetSession.
 * Each call then builds a fresh LanguageManager, MeasurementManager, TimeZoneManager or
 * GeocoderFactory, so nothing is kept between calls apart from the static logger. Every setter and
 * the cache reset check an application privilege on the session before writing. Language and
 * measurement setters look the resource up by key and throw LocaleResourceNotFoundException when
 * it is missing. Most results are wrapped in a SerializationWrapper named "result".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Privitix.Web.Services;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Serialization;

namespace Privitix.Localization.Service
{
	/// <summary>
	/// Service facade for languages, measurement tables, time zones and geocoder settings.
	/// </summary>
	public abstract class LocalizationFacade : ServiceFacadeBase
	{
        /// <summary>
        /// Used only for the debug trace in the session-based GetPhraseBook overload.
        /// </summary>
        static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
		#region IService Members

        /// <summary>
        /// Loads the phrase book directly through LanguageManager for the given user and
        /// application IDs, without consulting a session. strModules selects the module whose
        /// client phrase dictionary is returned.
        /// </summary>
        public Dictionary<string, string> GetPhraseBook(Int32 iAppId, Int32 iUserID, string strModules, string strLangPath)
        {
            LanguageManager langManager = new LanguageManager(strLangPath);
            Language lang = langManager.GetUserResource(iUserID, iAppId);
            
            return lang[strModules].Client.PhraseDictionary;
        }

        /// <summary>
        /// Uses the language already attached to the session's locale, so strLangPath is only
        /// logged here and plays no part in the lookup.
        /// </summary>
        public Dictionary<string, string> GetPhraseBook(Int32 iAppId, string strModules, string strLangPath)
        {
            m_logger.Debug("Enter iAppId = {0}, strModule = {1}, strLangPath = {2}", iAppId, strModules, strLangPath);
            Session session = this.GetSession(iAppId);

            return session.Locale.Lang[strModules].Client.PhraseDictionary;
        }

		/// <summary>
		/// Returns the language resources LanguageManager finds under strPath; no session or
		/// privilege is involved.
		/// </summary>
		public IEnumerable<Language> GetLanguages(string strPath)
		{
			LanguageManager langManager = new LanguageManager(strPath);
			return langManager.GetResources();
		}

        /// <summary>
        /// Read language for current site
        /// </summary>
        /// <returns>Language or null if not set</returns>
        public Language GetSiteLanguage(string strPath)
        {
            LanguageManager langManager = new LanguageManager(strPath);
            return langManager.GetSiteResource();
        }

        /// <summary>
        /// Read language for the user with aopid
        /// </summary>
        /// <param name="iAppId"></param>
        /// <returns>Language or null if not set</returns>
        public Language GetUserLanguage(string strPath, int iAppId)
        {
            // The session supplies the user and application objects that LanguageManager needs to
            // find the user's stored language.
            Session session = this.GetSession(iAppId);
            LanguageManager langManager = new LanguageManager(strPath);
            return langManager.GetUserResource(session.User, session.Application);
        }

        /// <summary>
        /// Sets the language for the current site.
        /// </summary>
        /// <param name="iApplicationID">ApplicationID</param>
        /// <param name="strLangKey">Language key</param>
        /// <param name="strPath">Path to language</param>
        /// <returns>Void</returns>
        /// <exception cref="AuthorizationException">The current user is not allowed to set the language</exception>
        public void SetSiteLanguage(Int32 iApplicationID, string strLangKey, string strPath)
        {
            // Site-wide changes require _SiteAdminUILogin. The check runs before any lookup, so an
            // unauthorised caller gets AuthorizationException even for an unknown key.
            if (!GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LanguageManager langManager = new LanguageManager(strPath);
            Language lang = langManager.GetResource(strLangKey);
            // A null result means no language with strLangKey exists under strPath. Throwing here
            // means SetSiteResource never receives null.
            if (lang == null)
            {
                throw new LocaleResourceNotFoundException("Language not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND);
            }
            langManager.SetSiteResource(lang);
        }

        /// <summary>
        /// Sets the language for the current user
        /// </summary>
        /// <param name="iApplicationID">ApplicationID</param>
        /// <param name="strLangKey">Language key</param>
        /// <param name="strPath">Path to language</param>
        /// <returns>Void</returns>
        /// <exception cref="AuthorizationException">The current user is not allowed to set the language</exception>
        /// <exception cref="LocaleResourceNotFoundException">Language not found</exception>
        public void SetUserLanguage(Int32 iApplicationID, string strLangKey, string strPath)
        {
            Session session = GetSession(iApplicationID);
            // Changing the caller's own language needs _ChangeLocalization, which is separate from
            // the site admin privilege.
            if (!session.CheckApplicationPrivilege("_ChangeLocalization"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Requires '_ChangeLocalization'",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LanguageManager langManager = new LanguageManager(strPath);
            Language lang = langManager.GetResource(strLangKey);
            if (lang == null)
            {
                throw new LocaleResourceNotFoundException("Language not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND);
            }
            // The language is stored against session.User, so only the calling user is affected.
            langManager.SetUserResource(lang, session.User);
		}

        /// <summary>
        /// Clears the language cache and then the measurement cache for strPath, both under a
        /// single _SiteAdminUILogin check.
        /// </summary>
        public void ResetResourceCache(Int32 iApplicationID, string strPath)
        {
            if (!GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LanguageManager langManager = new LanguageManager(strPath);
            langManager.ClearResourceCache();

            MeasurementManager msManager = new MeasurementManager(strPath);
            msManager.ClearResourceCache();
        }

        /// <summary>
        /// Reads the available measurement tables.
        /// </summary>
        /// <param name="iApplicationID">ApplicationID</param>
        /// <param name="strPath">Path to measurement files</param>
        /// <returns>A wrapped iterable list of measurement table objects</returns>
        public SerializationWrapper GetMeasurementTables(Int32 iApplicationID, string strPath)
        {
            // iApplicationID is not consulted; the list comes from strPath alone and needs no
            // privilege.
            MeasurementManager msManager = new MeasurementManager(strPath);
            return new SerializationWrapper(msManager.GetResources(), "result");
        }

        /// <summary>
        /// Reads the current user's measurement table. (from Locale.Measurement)
        /// </summary>
        /// <param name="iApplicationID">ApplicationID</param>
        /// <returns>MeasurementTable</returns>
        public SerializationWrapper GetUserMeasurementTable(Int32 iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            // Returns the measurement table already held in the session's locale instead of asking
            // MeasurementManager.
            return new SerializationWrapper(session.Locale.Measurement, "result");
        }
        
        /// <summary>
        /// Follows the same flow as SetUserLanguage: a _ChangeLocalization check, a lookup by name,
        /// then storage for session.User.
        /// </summary>
        public void SetUserMeasurementTable(Int32 iApplicationID, string strMeasurementName, string strPath)
        {
            Session session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_ChangeLocalization"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Requires '_ChangeLocalization'",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            MeasurementManager msManager = new MeasurementManager(strPath);
            MeasurementTable msTable = msManager.GetResource(strMeasurementName);
            if (msTable == null)
            {
                throw new LocaleResourceNotFoundException("Measurement table not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
            }
            msManager.SetUserResource(msTable, session.User);
        }


        public SerializationWrapper GetSiteMeasurementTable(string strPath)
        {
            // Builds a locale from strPath alone, with no session, and returns its measurement
            // table as the site's table.
            Locale loc = Privitix.Localization.LocaleFactory.CreateLocale(strPath);
            return new SerializationWrapper(loc.Measurement, "result");
        }


        /// <summary>
        /// Mirrors SetSiteLanguage for measurement tables. It is guarded by _SiteAdminUILogin and
        /// rejects unknown names before SetSiteResource is called.
        /// </summary>
        public void SetSiteMeasurementTable(Int32 iApplicationID, string strMeasurementName, string strPath)
        {
            if (!GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            MeasurementManager msManager = new MeasurementManager(strPath);
            MeasurementTable msTable = msManager.GetResource(strMeasurementName);
            if (msTable == null)
            {
                throw new LocaleResourceNotFoundException("Measurement table not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
            }
            msManager.SetSiteResource(msTable);
        }

        public SerializationWrapper GetTimeZone(string strName)
        {
            TimeZoneManager tzmanager = new TimeZoneManager();
            // No null check is made here, so the wrapper receives whatever GetResource returns for
            // strName.
            return new SerializationWrapper(tzmanager.GetResource(strName), "result");
        }

        public SerializationWrapper GetTimeZoneDescriptions()
        {
            TimeZoneManager tzmanager = new TimeZoneManager();
            // Wraps TimeZoneManager's zone tab for serialization; no session is needed.
            return new SerializationWrapper(tzmanager.GetZoneTab(), "result");
        }

        public SerializationWrapper GetUserTimeZone(Int32 iApplicationID)
        {
            // Takes the time zone from the session's locale rather than from TimeZoneManager.
            Locale loc = GetSession(iApplicationID).Locale;
            return new SerializationWrapper(loc.TimeZone, "result");
        }

        public SerializationWrapper GetApplicationTimeZone(Int32 iApplicationID)
        {
            TimeZoneManager tzmanager = new TimeZoneManager();
            // The session's application object selects which application's zone TimeZoneManager
            // returns.
            TimeZone tz = tzmanager.GetApplicationResource(GetSession(iApplicationID).Application);
            return new SerializationWrapper(tz, "result");
        }

        public SerializationWrapper GetSiteTimeZone()
        {
            TimeZoneManager tzmanager = new TimeZoneManager();
            TimeZone tz = tzmanager.GetSiteResource();
            return new SerializationWrapper(tz, "result");
        }

        /// <summary>
        /// Requires _SetApplicationTimeZone. Without it, the method returns without throwing and
        /// changes nothing, whereas SetSiteTimeZone throws in the same situation.
        /// </summary>
        public void SetApplicationTimeZone(Int32 iApplicationID, string strFullName)
        {
            Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_SetApplicationTimeZone"))
            {
                TimeZoneManager tzmanager = new TimeZoneManager();
                TimeZone tz = tzmanager.GetResource(strFullName);
                if (tz == null)
                {
                    throw new LocaleResourceNotFoundException("TimeZone not found: " + strFullName,
                        LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
                }
                tzmanager.SetApplicationResource(tz, session.ApplicationID);
            }
        }

        public void SetSiteTimeZone(Int32 iApplicationID, string strFullName)
        {
            Session session = GetSession(iApplicationID);
            if (!session.CheckApplicationPrivilege("_SetSiteTimeZone"))
            {
                // The message includes session.User through String.Format and passes no predefined
                // language key, unlike the other authorization failures in this class.
                throw new AuthorizationException(
                    String.Format("User: {0} have insufficient rights to change TimeZone", session.User));
            }
            TimeZoneManager tzmanager = new TimeZoneManager();
            TimeZone tz = tzmanager.GetResource(strFullName);
            if (tz == null)
            {
                throw new LocaleResourceNotFoundException("TimeZone not found: " + strFullName,
                    LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
            }
            tzmanager.SetSiteResource(tz);
        }

        /// <summary>
        /// Requires _EditApplicationSetting. Without it nothing is stored and no exception is
        /// raised; with it, the key is saved for iApplicationID.
        /// </summary>
        public void SetApplicationGeocoderLanguageKey(Int32 iApplicationID, string strGeocodingLanguageKey)
        {
            Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditApplicationSetting"))
            {
                Geo.Geocoding.GeocoderFactory geocoderfactory = new Privitix.Geo.Geocoding.GeocoderFactory();
                geocoderfactory.SetApplicationGeocoderLanguageKey(iApplicationID, strGeocodingLanguageKey);
            }
        }

        public String GetApplicationGeocoderLanguageKey(Int32 iApplicationID)
        {
            // Reading the key requires no privilege; the factory looks it up by iApplicationID.
            Session session = GetSession(iApplicationID);
            Geo.Geocoding.GeocoderFactory geocoderfactory = new Privitix.Geo.Geocoding.GeocoderFactory();
            return geocoderfactory.GetApplicationGeocoderLanguageKey(iApplicationID);
        }

        /// <summary>
        /// Site-level geocoder settings need _EditSiteSetting rather than _EditApplicationSetting.
        /// A caller without it sees no error and nothing changes.
        /// </summary>
        public void SetSiteGeocoderLanguageKey(Int32 iApplicationID, string strGeocodingLanguageKey)
        {
            Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditSiteSetting"))
            {
                Geo.Geocoding.GeocoderFactory geocoderfactory = new Privitix.Geo.Geocoding.GeocoderFactory();
                geocoderfactory.SetSiteGeocoderLanguageKey(strGeocodingLanguageKey);
            }
        }

        /// <summary>
        /// Returns the site-wide key; iApplicationID only serves to resolve the session.
        /// </summary>
        public String GetSiteGeocoderLanguageKey(Int32 iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            Geo.Geocoding.GeocoderFactory geofactory = new Privitix.Geo.Geocoding.GeocoderFactory();
            return geofactory.GetSiteGeocoderLanguageKey();
        }

        /// <summary>
        /// Uses the same privilege rule as SetApplicationGeocoderLanguageKey, applied to the
        /// address format template stored for iApplicationID.
        /// </summary>
        public void SetApplicationGeocoderAddressFormatTemplate(Int32 iApplicationID, string strAddressFormatTemplate)
        {
            Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditApplicationSetting"))
            {
                Geo.Geocoding.GeocoderFactory geocoderfactory = new Privitix.Geo.Geocoding.GeocoderFactory();
                geocoderfactory.SetApplicationGeocoderAddressFormatTemplate(iApplicationID, strAddressFormatTemplate);
            }
        }

        public String GetApplicationGeocoderAddressFormatTemplate(Int32 iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            Geo.Geocoding.GeocoderFactory geocoderfactory = new Privitix.Geo.Geocoding.GeocoderFactory();
            return geocoderfactory.GetApplicationGeocoderAddressFormatTemplate(iApplicationID);
        }

        /// <summary>
        /// Works like SetSiteGeocoderLanguageKey but for the template: it is guarded by
        /// _EditSiteSetting and is silently skipped without it.
        /// </summary>
        public void SetSiteGeocoderAddressFormatTemplate(Int32 iApplicationID, string strAddressFormatTemplate)
        {
            Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditSiteSetting"))
            {
                Geo.Geocoding.GeocoderFactory geocoderfactory = new Privitix.Geo.Geocoding.GeocoderFactory();
                geocoderfactory.SetSiteGeocoderAddressFormatTemplate(strAddressFormatTemplate);
            }
        }

        /// <summary>
        /// Returns the site-wide template from the factory, which takes no application argument.
        /// </summary>
        public String GetSiteGeocoderAddressFormatTemplate(Int32 iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            Geo.Geocoding.GeocoderFactory geofactory = new Privitix.Geo.Geocoding.GeocoderFactory();
            return geofactory.GetSiteGeocoderAddressFormatTemplate();
        }
		#endregion
	}
	
}
