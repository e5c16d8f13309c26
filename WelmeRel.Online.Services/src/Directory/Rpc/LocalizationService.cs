/*
 * Exposes localization reads and writes over JSON-RPC by forwarding each call to a
 * LocalizationFacade that is created once per handler instance from the session id. Calls that
 * work with language files, phrase books, measurement tables or the resource cache first read
 * ServerConfiguration.LanguagesAbsolutePath and hand it to the facade. Language lists, key edits,
 * time zones and geocoder settings are forwarded without that path. Some methods parse a string
 * GUID before forwarding, so bad input fails before the facade runs. The two combined settings
 * methods call three facade setters in a fixed order. The only state is the cached facade.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Net.Http.Rpc;
using Jayrock.JsonRpc;
using Privitix.Localization;
using System.IO;
using Privitix.Serialization;
using WelmeRel.Online.Services;
using Privitix.Configuration;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    /// <summary>
    /// JSON-RPC front for languages, phrase books, measurement tables, time zones and geocoder
    /// settings, published under "Localization". Most calls pass the configured languages path
    /// through to the facade.
    /// </summary>
    [MigratedService]
    [Loadable(Description = "Localization RPC Service")]
    public class LocalizationService : RpcHandler
    {
        /// <summary>
        /// Holds null until Facade is first read, then the same instance serves every later call on
        /// this handler.
        /// </summary>
        LocalizationFacade m_facade;

        /// <summary>
        /// Uses the GetPhraseBook overload that takes userId. The next method uses the overload
        /// without a user, and in both the path is passed last.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public Dictionary<string, string> GetUserPhraseBook(int appId, int userId, string module)
        {
            // The path is read again on each call rather than kept in a field, as in the other
            // path-based methods.
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            return Facade.GetPhraseBook(appId, userId, module, langPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Dictionary<string, string> GetPhraseBook(int appId, string module)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            return Facade.GetPhraseBook(appId, module, langPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<Language> GetLanguages()
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            return Facade.GetLanguages(langPath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Language GetSiteLanguage()
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            return Facade.GetSiteLanguage(langPath);
        }

        /// <summary>
        /// The facade takes the path first and appId second here, the reverse of the order the
        /// setters use.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public Language GetUserLanguage(int appId)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            return Facade.GetUserLanguage(langPath, appId);
        }

        /// <summary>
        /// langKey is forwarded unchanged. SetUserLocalizationSettings passes a GUID string into
        /// this same parameter.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetUserLanguage(int appId, string langKey)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            Facade.SetUserLanguage(appId, langKey, langPath); 
        }

        /// <summary>
        /// This setter needs appId even though it changes the site-level language.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetSiteLanguage(int appId, string langKey)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            Facade.SetSiteLanguage(appId, langKey, langPath); 
        }

        /// <summary>
        /// These language-list lookups depend on appId only and take no languages path.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<LanguageEntry> GetUserEditableLanguages(int appId)
        {
            return Facade.GetUserEditableLanguages(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<CustomTranslation> GetAllKeysTranslationPairs(int appId, string strGuid)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            // A malformed strGuid makes new Guid throw FormatException before the facade is
            // called.
            return Facade.GetAllKeysTranslationPairs(appId, langPath, new Guid(strGuid));
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<LanguageEntry> GetUserOriginalLanguages(int appId)
        {
            // The RPC name says "Original", but it calls the facade's GetUserSystemLanguages.
            return Facade.GetUserSystemLanguages(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<LanguageEntry> GetUserLanguages(int appId)
        {
            return Facade.GetUserLanguages(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Guid CreateNewLanguage(int appId, LanguageEntry entry)
        {
            return Facade.CreateNewLanguage(appId, entry);
        }

        [JsonRpcMethod(Idempotent = true)]
        public void ModifyLanguage(int appId, LanguageEntry entry)
        {
            Facade.ModifyLanguage(appId, entry);
        }

        /// <summary>
        /// As in GetAllKeysTranslationPairs, strGuid is parsed first, so a malformed or null string
        /// throws before any update reaches the facade.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void UpdateKeyTranslationPair(int appId, string strGuid, string strKey, string strTranslation, string strModule, bool bClient, bool bServer)
        {
            Facade.UpdateKeyTranslationPair(appId, new Guid(strGuid), strKey, strTranslation, strModule, bClient, bServer);
        }

        /// <summary>
        /// new Guid throws ArgumentNullException for a null strGuid and FormatException for a
        /// malformed one, so nothing is deleted in either case.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void DeleteLanguage(int appId, string strGuid)
        {
            Facade.DeleteLanguage(appId, new Guid(strGuid));
        }

        [JsonRpcMethod(Idempotent = true)]
        public void UpdateLocalization(int appId)
        {
            Facade.UpdateLocalization(appId);
        }

        /// <summary>
        /// Unlike UpdateKeyTranslationPair, strLangGuid is passed on as a raw string, so any
        /// parsing is left to the facade.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void CreateNewKey(int appId, string strLangGuid, string strKeyPhrase, string strTranslation, string strModule, bool bClient, bool bServer)
        {
            Facade.CreateNewKey(appId, strLangGuid, strKeyPhrase, strTranslation, strModule, bClient, bServer);
        }

        [JsonRpcMethod(Idempotent = true)]
        public List<ModuleCategory> GetModulesForKeyCreation(int appId)
        {
            return Facade.GetModulesForKeyCreation(appId);
        }

        /// <summary>
        /// Listing the tables needs the path, and so does SetUserMeasurementTable.
        /// GetUserMeasurementTable below reads the user's choice without it.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetMeasurementTables(int appId)
        {
            return Facade.GetMeasurementTables(appId, ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserMeasurementTable(int appId)
        {
            return Facade.GetUserMeasurementTable(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public void SetUserMeasurementTable(int appId, string strMeasurementName)
        {
            Facade.SetUserMeasurementTable(appId, strMeasurementName, ServerConfiguration.LanguagesAbsolutePath);
        }

        /// <summary>
        /// The site table is read without an appId, while SetSiteMeasurementTable requires one.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSiteMeasurementTable()
        {
            return Facade.GetSiteMeasurementTable(ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public void SetSiteMeasurementTable(int appId, string strMeasurementName)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            Facade.SetSiteMeasurementTable(appId, strMeasurementName, langPath);
        }

        /// <summary>
        /// None of the time zone methods use the languages path. This one looks a zone up by its
        /// name alone.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTimeZone(string strName)
        {
            return Facade.GetTimeZone(strName);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTimeZoneDescriptions()
        {
            return Facade.GetTimeZoneDescriptions();
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserTimeZone(int appId)
        {
            return Facade.GetUserTimeZone(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetApplicationTimeZone(int appId)
        {
            return Facade.GetApplicationTimeZone(appId);
        }

        /// <summary>
        /// appId and iApplicationID are both forwarded unchanged, and the facade decides which
        /// application's zone is returned.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)] 
        public SerializationWrapper GetApplicationTimeZoneByApplicationID(int appId, int iApplicationID)
        {
            return Facade.GetApplicationTimeZoneByApplicationID(appId, iApplicationID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSiteTimeZone()
        {
            return Facade.GetSiteTimeZone();
        }

        /// <summary>
        /// SetUserLocalizationSettings also calls this setter for its time zone step.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetApplicationTimeZone(int appId, string strFullName)
        {
            Facade.SetApplicationTimeZone(appId, strFullName);
        }

        /// <summary>
        /// The three settings are applied one after another, not as a unit. If a later call throws,
        /// the earlier settings stay changed.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetSiteLocalizationSettings(int appId, string strLangName, string strMeasurementName, string strTimeZone)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            Facade.SetSiteLanguage(appId, strLangName, langPath);
            Facade.SetSiteMeasurementTable(appId, strMeasurementName, langPath);
            // SetSiteTimeZone is not published as a separate RPC method, so clients reach it only
            // through this combined call.
            Facade.SetSiteTimeZone(appId, strTimeZone);
        }

        /// <summary>
        /// The language argument here is a GUID string, passed to SetUserLanguage as its language
        /// key. The time zone is stored at application level, not per user.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetUserLocalizationSettings(int appId, string strLangGUID, string strMeasurementName, string strTimeZone)
        {
            string langPath = ServerConfiguration.LanguagesAbsolutePath;
            Facade.SetUserLanguage(appId, strLangGUID, langPath);
            Facade.SetUserMeasurementTable(appId, strMeasurementName, langPath);
            Facade.SetApplicationTimeZone(appId, strTimeZone);
        }
                
        /// <summary>
        /// The four geocoder accessors below forward straight to the facade without the languages
        /// path. The site variants still require appId.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetApplicationGeocoderLanguageKey(int appId, string strGeocodingLanguageKey)
        {
            Facade.SetApplicationGeocoderLanguageKey(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetApplicationGeocoderLanguageKey(int appId)
        {
            return Facade.GetApplicationGeocoderLanguageKey(appId);
        }

        /// <summary>
        /// Despite its name, strGeocodingLanguageKey carries the address format template here.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void SetApplicationGeocoderAddressFormatTemplate(int appId, string strGeocodingLanguageKey)
        {
            Facade.SetApplicationGeocoderAddressFormatTemplate(appId, strGeocodingLanguageKey);
            
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetApplicationGeocoderAddressFormatTemplate(int appId)
        {
            return Facade.GetApplicationGeocoderAddressFormatTemplate(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public void SetSiteGeocoderLanguageKey(int appId, string strGeocodingLanguageKey)
        {
            Facade.SetSiteGeocoderLanguageKey(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetSiteGeocoderLanguageKey(int appId)
        {
            return Facade.GetSiteGeocoderLanguageKey(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public void SetSiteGeocoderAddressFormatTemplate(int appId, string strGeocodingLanguageKey)
        {
            Facade.SetSiteGeocoderAddressFormatTemplate(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetSiteGeocoderAddressFormatTemplate(int appId)
        {
            return Facade.GetSiteGeocoderAddressFormatTemplate(appId);
        }

        /// <summary>
        /// Takes both appId and the languages path.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public void ResetResourceCache(int appId)
        {
            Facade.ResetResourceCache(appId, ServerConfiguration.LanguagesAbsolutePath);
        }

        /// <summary>
        /// Every RPC method reaches the facade only through this property, so all of them share one
        /// facade built from the same session.
        /// </summary>
        protected LocalizationFacade Facade
        {
            get
            {
                // The facade is built on first access from SessionID cast to int, and the ?? then
                // returns the cached instance.
                return m_facade ?? (m_facade = new LocalizationFacade((int)SessionID));
            }
        }

        /// <summary>
        /// Returning a different string here changes the published name given in the class summary.
        /// </summary>
        public override string Namespace
        {
            get { return "Localization"; }
        }
    }
}
