/*
 * Exposes localization settings as JSON-RPC methods. Each public method passes its arguments to a
 * LocalizationFacade and returns the facade's result unchanged. Calls that work with language
 * files read the languages directory from ServerConfiguration.LanguagesAbsolutePath on every
 * request, so a configuration change applies to the next call. Time zone and geocoder calls, and
 * one measurement getter, pass no path. One lazily created facade serves all methods of an
 * instance. Getters are marked idempotent, while setters and the cache reset are not.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using Jayrock.JsonRpc;
using Privitix.Serialization;

using Privitix.Configuration;
using NLog;
using Privitix.Web.Services;

namespace Privitix.Localization.Service.json
{
	/// <summary>
	/// A JSON-RPC service whose methods only read the configured path and delegate to the facade,
	/// keeping no per-call state.
	/// </summary>
	public class Locale : Privitix.Json.Rpc.JsonServiceBase
	{
		#region ILocalization Members

        /// <summary>
        /// Backing field for the LocalizationFacade property. It stays null until that property is
        /// first read, and no other member reads it directly.
        /// </summary>
        private LocalizationFacade m_LocalizationFacade;

        /// <summary>
		/// Reads the phrase book of a module for the given user
		/// </summary>
		/// <param name="userId">ID of the user whose language is used</param>
        [JsonRpcMethod(Idempotent = true)]
        public Dictionary<string, string> GetUserPhraseBook(Int32 appId, Int32 userId, string module)
        {
            // get settings from server config
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            // userId chooses whose language is used, rather than the session's. That is the only
            // difference from GetPhraseBook below, which calls the facade overload without it.
            return this.LocalizationFacade.GetPhraseBook(appId, userId, module, strLangPath);
        }

		/// <summary>
		/// Reads the phrase book of a module for the current session
		/// </summary>
		/// <param name="appId">ApplicationID needed for lookup of the session</param>
        [JsonRpcMethod(Idempotent = true)]
        public Dictionary<string, string> GetPhraseBook(Int32 appId, string module)
        {
            // get settings from server config
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            // Without userId, the facade overload has only appId and the module to work out which
            // language to load.
            return this.LocalizationFacade.GetPhraseBook(appId, module, strLangPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<Language> GetLanguages()
        {
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;
            return this.LocalizationFacade.GetLanguages( strLangPath );
        }

        [JsonRpcMethod(Idempotent = true)]
        public Language GetSiteLanguage()
        {
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;
            return this.LocalizationFacade.GetSiteLanguage(strLangPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Language GetUserLanguage(Int32 appId)
        {
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;
            // Unlike the other calls, this facade method takes the path first and appId second.
            // Because one is a string and the other an Int32, swapping them fails to compile
            // rather than misbehaving.
            return this.LocalizationFacade.GetUserLanguage(strLangPath, appId);
        }

        /// <summary>
        /// This setter changes stored state.
        /// </summary>
        [JsonRpcMethod]
        public void SetUserLanguage(Int32 appId, string langKey)
        {
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;
            this.LocalizationFacade.SetUserLanguage(appId, langKey, strLangPath);
        }

        [JsonRpcMethod]
        public void SetSiteLanguage(Int32 appId, string langKey)
        {
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;
            this.LocalizationFacade.SetSiteLanguage(appId, langKey, strLangPath);
        }

        /// <summary>
        /// appId is forwarded but not used by the facade.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetMeasurementTables(Int32 appId)
        {
            string strPath = ServerConfiguration.LanguagesAbsolutePath;
            // The same languages directory is used for measurement tables as for phrase books, so
            // both are looked up under one configured path.
            return this.LocalizationFacade.GetMeasurementTables(appId,strPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserMeasurementTable(Int32 appId)
        {
            // No languages path is passed here, unlike GetMeasurementTables and both measurement
            // setters.
            return this.LocalizationFacade.GetUserMeasurementTable(appId);
        }

        [JsonRpcMethod]
        public void SetUserMeasurementTable(Int32 appId, String strMeasurementName)
        {
            this.LocalizationFacade.SetUserMeasurementTable(appId, strMeasurementName, ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSiteMeasurementTable()
        {
            // The site table is read without an appId, while SetSiteMeasurementTable below
            // requires one.
            return this.LocalizationFacade.GetSiteMeasurementTable(ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod]
        public void SetSiteMeasurementTable(Int32 appId, String strMeasurementName)
        {
            string strPath = ServerConfiguration.LanguagesAbsolutePath;
            this.LocalizationFacade.SetSiteMeasurementTable(appId, strMeasurementName, strPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTimeZone(String strName)
        {
            // Time zones are looked up by name alone, with no languages path and no appId.
            return this.LocalizationFacade.GetTimeZone(strName);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTimeZoneDescriptions()
        {
            return this.LocalizationFacade.GetTimeZoneDescriptions();
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserTimeZone(Int32 appId)
        {
            return this.LocalizationFacade.GetUserTimeZone(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetApplicationTimeZone(Int32 appId)
        {
            // The application time zone is also what SetUserLocalizationSettings writes for the
            // user, so GetApplicationTimeZone and GetUserTimeZone may differ.
            return this.LocalizationFacade.GetApplicationTimeZone(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSiteTimeZone()
        {
            // There is no standalone SetSiteTimeZone method in this service. The site time zone is
            // written only through SetSiteLocalizationSettings.
            return this.LocalizationFacade.GetSiteTimeZone();
        }

        [JsonRpcMethod]
        public void SetApplicationTimeZone(Int32 appId, String strFullName)
        {
            this.LocalizationFacade.SetApplicationTimeZone(appId, strFullName);
        }

        /// <summary>
        /// The three setters run in order with no rollback. If a later step fails, for example on
        /// an unknown time zone, the earlier settings stay changed.
        /// </summary>
        [JsonRpcMethod]
        public void SetSiteLocalizationSettings(Int32 appId, String strLangName, String strMeasurementName, String strTimeZone)
        {
            // The path is read once and reused by both file-based setters. The time zone setter
            // does not take it.
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            this.LocalizationFacade.SetSiteLanguage(appId, strLangName, strLangPath);
            this.LocalizationFacade.SetSiteMeasurementTable(appId, strMeasurementName, strLangPath);
            // This is the only place this class calls the facade's SetSiteTimeZone.
            this.LocalizationFacade.SetSiteTimeZone(appId, strTimeZone);
        }

        // Added methods for setting localization variables to the user

        [JsonRpcMethod]
        public void SetUserLocalizationSettings(Int32 appId, String strLangName, String strMeasurementName, String strTimeZone)
        {
            // The order matches the site variant: language, then measurement table, then time
            // zone, with the same lack of rollback if a later step throws.
            string strLangPath = ServerConfiguration.LanguagesAbsolutePath;

            this.LocalizationFacade.SetUserLanguage(appId,strLangName, strLangPath);
            this.LocalizationFacade.SetUserMeasurementTable(appId, strMeasurementName, strLangPath);
            // The user's time zone is stored with SetApplicationTimeZone, the same facade call
            // used by the standalone SetApplicationTimeZone method, so both write one setting.
            this.LocalizationFacade.SetApplicationTimeZone(appId, strTimeZone);
        }

        [JsonRpcMethod]
        public void SetApplicationGeocoderLanguageKey(Int32 appId, String strGeocodingLanguageKey)
        {
            // Geocoder settings are plain strings passed through as given, with no languages path.
            this.LocalizationFacade.SetApplicationGeocoderLanguageKey(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public String GetApplicationGeocoderLanguageKey(Int32 appId)
        {
            // The string comes straight from the facade, so an unset key reaches the client as
            // whatever the facade returns.
            return this.LocalizationFacade.GetApplicationGeocoderLanguageKey(appId);
        }

        /// <summary>
        /// The parameter carries the address format template despite its name.
        /// </summary>
        [JsonRpcMethod]
        public void SetApplicationGeocoderAddressFormatTemplate(Int32 appId, String strGeocodingLanguageKey)
        {
            this.LocalizationFacade.SetApplicationGeocoderAddressFormatTemplate(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public String GetApplicationGeocoderAddressFormatTemplate(Int32 appId)
        {
            return this.LocalizationFacade.GetApplicationGeocoderAddressFormatTemplate(appId);
        }

        [JsonRpcMethod]
        public void SetSiteGeocoderLanguageKey(Int32 appId, String strGeocodingLanguageKey)
        {
            this.LocalizationFacade.SetSiteGeocoderLanguageKey(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public String GetSiteGeocoderLanguageKey(Int32 appId)
        {
            // This site getter takes an appId, unlike GetSiteLanguage, GetSiteMeasurementTable and
            // GetSiteTimeZone.
            return this.LocalizationFacade.GetSiteGeocoderLanguageKey(appId);
        }

        /// <summary>
        /// The parameter carries the address format template despite its name.
        /// </summary>
        [JsonRpcMethod]
        public void SetSiteGeocoderAddressFormatTemplate(Int32 appId, String strGeocodingLanguageKey)
        {
            this.LocalizationFacade.SetSiteGeocoderAddressFormatTemplate(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public String GetSiteGeocoderAddressFormatTemplate(Int32 appId)
        {
            // The address format template is read and written with the same appId-only arguments
            // as the language key.
            return this.LocalizationFacade.GetSiteGeocoderAddressFormatTemplate(appId);
        }

        [JsonRpcMethod]
        public void ResetResourceCache(Int32 appId)
        {
            // This method is not marked idempotent. The facade receives both the appId and the
            // current languages path.
            this.LocalizationFacade.ResetResourceCache(appId,ServerConfiguration.LanguagesAbsolutePath);
        }

		#endregion

        /// <summary>
        /// The facade is created on first use and then kept for the lifetime of this instance;
        /// subclasses can override it to supply another facade.
        /// </summary>
        protected virtual LocalizationFacade LocalizationFacade
        {
            get
            {
                // JsonLocalizationFacade is the default whenever no subclass overrides this
                // property.
                if (m_LocalizationFacade == null)
                {
                    m_LocalizationFacade = new JsonLocalizationFacade();
                }

                return m_LocalizationFacade;
            }
        }

	}
}
