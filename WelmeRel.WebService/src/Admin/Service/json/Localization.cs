/*
 * Publishes localization settings and language editing as JSON-RPC methods. Every method forwards
 * to one LocalizationFacade, which is created on first use. Reads are marked idempotent and writes
 * are not. Many calls also pass ServerConfiguration.LanguagesAbsolutePath, which is read again on
 * each call. GUIDs arrive from the client as strings and are parsed here before they are
 * forwarded. The combined setters apply several settings in a fixed order and then call
 * UpdateLocalization.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;
using Privitix.Configuration;
using Privitix.Localization;
using Privitix.Reflection;

namespace WelmeRel.Admin.Service.json
{
    /// <summary>
    /// The Loadable attribute registers the class as a pluggable service; Namespace and Url below
    /// give its RPC name and endpoint path.
    /// </summary>
    [Loadable(Description="Localization Service")]
    public class Localization : PluginableJsonServiceBase
    {
        LocalizationFacade m_facade = null;

        /// <summary>
        /// Creates the facade on the first access and reuses it for every later call on this
        /// service instance.
        /// </summary>
        LocalizationFacade LocalizationFacade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new LocalizationFacade();
                }

                return m_facade;
            }
        }

        #region Get-Functions
        /// <summary>
        /// Unlike GetPhraseBook, this overload also passes a userId, so the phrase book can be
        /// resolved for that user and not only for the application.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public Dictionary<string, string> GetUserPhraseBook(int appId, int userId, string module)
        {
            string phrasefile = ServerConfiguration.LanguagesAbsolutePath;
            return LocalizationFacade.GetPhraseBook(appId, userId, module, phrasefile);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Dictionary<string, string> GetPhraseBook(int appId, string module)
        {
            string phrasefile = ServerConfiguration.LanguagesAbsolutePath;
            return LocalizationFacade.GetPhraseBook(appId, module, phrasefile);
        }

        /// <summary>
        /// Lists the languages available under the configured languages path.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<Language> GetLanguages()
        {
            string strFilePath = ServerConfiguration.LanguagesAbsolutePath;
            return LocalizationFacade.GetLanguages(strFilePath);
        }

        /// <summary>
        /// The site-wide language; unlike GetUserLanguage it takes no appId.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public Language GetSiteLanguage()
        {
            string strFilePath = ServerConfiguration.LanguagesAbsolutePath;
            return LocalizationFacade.GetSiteLanguage(strFilePath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Language GetUserLanguage(int appId)
        {
            string strFilePath = ServerConfiguration.LanguagesAbsolutePath;
            return LocalizationFacade.GetUserLanguage(strFilePath, appId);
        }
        #endregion

        #region Set-Functions
        /// <summary>
        /// The language is chosen by langKey, and the languages path is passed so the facade can
        /// resolve the key.
        /// </summary>
        [JsonRpcMethod]
        public void SetUserLanguage(int appId, string langKey)
        {
            string strFilePath = ServerConfiguration.LanguagesAbsolutePath;
            LocalizationFacade.SetUserLanguage(appId, langKey, strFilePath);
        }

        [JsonRpcMethod]
        public void SetSiteLanguage(int appId, string langKey)
        {
            string strFilePath = ServerConfiguration.LanguagesAbsolutePath;
            LocalizationFacade.SetSiteLanguage(appId, langKey, strFilePath);
        }
        #endregion

        #region Language Editor Facade functions
        /// <summary>
        /// The language editor methods below take a session appId and mostly no path, except the
        /// ones that read translations.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<LanguageEntry> GetUserEditableLanguages(int appId)
        {
            return LocalizationFacade.GetUserEditableLanguages(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<CustomTranslation> GetAllKeysTranslationPairs(int appId, string strGuid)
        {
            string strFilePath = ServerConfiguration.LanguagesAbsolutePath;
            // The Guid constructor throws FormatException for a string that is not a GUID and
            // ArgumentNullException for null, so a bad strGuid fails here before the facade is
            // called.
            return LocalizationFacade.GetAllKeysTranslationPairs(appId, strFilePath, new Guid(strGuid));
        }

        /// <summary>
        /// The RPC name GetUserOriginalLanguages maps to the facade's GetUserSystemLanguages.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<LanguageEntry> GetUserOriginalLanguages(int appId)
        {
            return LocalizationFacade.GetUserSystemLanguages(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public IEnumerable<LanguageEntry> GetUserLanguages(int appId)
        {
            return LocalizationFacade.GetUserLanguages(appId);
        }

        /// <summary>
        /// Returns the new language's Guid; the other editor methods take that value back as a
        /// string.
        /// </summary>
        [JsonRpcMethod]
        public Guid CreateNewLanguage(int appId, LanguageEntry entry)
        {
            return LocalizationFacade.CreateNewLanguage(appId, entry);
        }

        [JsonRpcMethod]
        public void ModifyLanguage(int appId, LanguageEntry entry)
        {
            LocalizationFacade.ModifyLanguage(appId, entry);
        }

        /// <summary>
        /// bClient and bServer are forwarded unchanged with the key, translation and module;
        /// strGuid is parsed first, as in GetAllKeysTranslationPairs.
        /// </summary>
        [JsonRpcMethod]
        public void UpdateKeyTranslationPair(int appId, string strGuid, string strKey, string strTranslation, string strModule, bool bClient, bool bServer)
        {
            LocalizationFacade.UpdateKeyTranslationPair(appId, new Guid(strGuid), strKey, strTranslation, strModule, bClient, bServer);
        }

        [JsonRpcMethod]
        public void DeleteLanguage(int appId, string strGuid)
        {
            LocalizationFacade.DeleteLanguage(appId, new Guid(strGuid));
        }

        [JsonRpcMethod]
        public void UpdateLocalization(int appId)
        {
            LocalizationFacade.UpdateLocalization(appId);
        }

        /// <summary>
        /// Unlike the other editor methods, strLangGuid is forwarded as a string without parsing
        /// here.
        /// </summary>
        [JsonRpcMethod]
        public void CreateNewKey(int appId, string strLangGuid, string strKeyPhrase, string strTranslation, string strModule, bool bClient, bool bServer)
        {
            LocalizationFacade.CreateNewKey(appId, strLangGuid, strKeyPhrase, strTranslation, strModule, bClient, bServer);
        }

        [JsonRpcMethod(Idempotent = true)]
        public List<ModuleCategory> GetModulesForKeyCreation(int appId)
        {
            return LocalizationFacade.GetModulesForKeyCreation(appId);
        }
        #endregion

        #region Localization functions

        /// <summary>
        /// Measurement tables are read from the languages path, like the phrase books.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetMeasurementTables(int appId)
        {
            return LocalizationFacade.GetMeasurementTables(appId, ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserMeasurementTable(int appId)
        {
            return LocalizationFacade.GetUserMeasurementTable(appId);
        }

        [JsonRpcMethod]
        public void SetUserMeasurementTable(int appId, string strMeasurementName)
        {
            LocalizationFacade.SetUserMeasurementTable(appId, strMeasurementName, ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSiteMeasurementTable()
        {
            return LocalizationFacade.GetSiteMeasurementTable(ServerConfiguration.LanguagesAbsolutePath);
        }

        [JsonRpcMethod]
        public void SetSiteMeasurementTable(int appId, string strMeasurementName)
        {
            string strLocalizationPath = ServerConfiguration.LanguagesAbsolutePath;
            LocalizationFacade.SetSiteMeasurementTable(appId, strMeasurementName, strLocalizationPath);
        }

        /// <summary>
        /// Looks up one time zone by strName; the other time zone getters choose by scope: user,
        /// application or site.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTimeZone(string strName)
        {
            return LocalizationFacade.GetTimeZone(strName);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTimeZoneDescriptions()
        {
            return LocalizationFacade.GetTimeZoneDescriptions();
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserTimeZone(int appId)
        {
            return LocalizationFacade.GetUserTimeZone(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetApplicationTimeZone(int appId)
        {
            return LocalizationFacade.GetApplicationTimeZone(appId);
        }

        /// <summary>
        /// Forwards both the session appId and a separate iApplicationID unchanged.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetApplicationTimeZoneByApplicationID(int appId, int iApplicationID)
        {
            return LocalizationFacade.GetApplicationTimeZoneByApplicationID(appId, iApplicationID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSiteTimeZone()
        {
            return LocalizationFacade.GetSiteTimeZone();
        }

        [JsonRpcMethod]
        public void SetApplicationTimeZone(int appId, string strFullName)
        {
            LocalizationFacade.SetApplicationTimeZone(appId, strFullName);
        }

        /// <summary>
        /// Applies language, measurement table and time zone in that order, then
        /// UpdateLocalization. The steps are not wrapped together: if one throws, the earlier
        /// settings stay and UpdateLocalization is not reached.
        /// </summary>
        [JsonRpcMethod]
        public void SetSiteLocalizationSettings(int appId, string strLangName, string strMeasurementName, string strTimeZone)
        {
            string strLocalizationPath = ServerConfiguration.LanguagesAbsolutePath;
            LocalizationFacade.SetSiteLanguage(appId, strLangName, strLocalizationPath);
            LocalizationFacade.SetSiteMeasurementTable(appId, strMeasurementName, strLocalizationPath);
            LocalizationFacade.SetSiteTimeZone(appId, strTimeZone);
            LocalizationFacade.UpdateLocalization(appId);
        }

        /// <summary>
        /// The user variant sets the time zone through SetApplicationTimeZone, not through a
        /// user-level setter, and then calls UpdateLocalization like the site variant.
        /// </summary>
        [JsonRpcMethod]
        public void SetUserLocalizationSettings(int appId, string strLangGUID, string strMeasurementName, string strTimeZone)
        {
            string strLocalizationPath = ServerConfiguration.LanguagesAbsolutePath;
            LocalizationFacade.SetUserLanguage(appId, strLangGUID, strLocalizationPath);
            LocalizationFacade.SetUserMeasurementTable(appId, strMeasurementName, strLocalizationPath);
            LocalizationFacade.SetApplicationTimeZone(appId, strTimeZone);
            LocalizationFacade.UpdateLocalization(appId);
        }

        [JsonRpcMethod]
        public void SetApplicationGeocoderLanguageKey(int appId, string strGeocodingLanguageKey)
        {
            LocalizationFacade.SetApplicationGeocoderLanguageKey(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetApplicationGeocoderLanguageKey(int appId)
        {
            return LocalizationFacade.GetApplicationGeocoderLanguageKey(appId);
        }


        /// <summary>
        /// The string argument is forwarded unchanged to the facade's address format template
        /// setter, whatever its parameter name.
        /// </summary>
        [JsonRpcMethod]
        public void SetApplicationGeocoderAddressFormatTemplate(int appId, string strGeocodingLanguageKey)
        {
            LocalizationFacade.SetApplicationGeocoderAddressFormatTemplate(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetApplicationGeocoderAddressFormatTemplate(int appId)
        {
            return LocalizationFacade.GetApplicationGeocoderAddressFormatTemplate(appId);
        }


        /// <summary>
        /// The site-level geocoder setters and getters still take an appId, which is forwarded with
        /// the value.
        /// </summary>
        [JsonRpcMethod]
        public void SetSiteGeocoderLanguageKey(int appId, string strGeocodingLanguageKey)
        {
            LocalizationFacade.SetSiteGeocoderLanguageKey(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetSiteGeocoderLanguageKey(int appId)
        {
            return LocalizationFacade.GetSiteGeocoderLanguageKey(appId);
        }

        [JsonRpcMethod]
        public void SetSiteGeocoderAddressFormatTemplate(int appId, string strGeocodingLanguageKey)
        {
            LocalizationFacade.SetSiteGeocoderAddressFormatTemplate(appId, strGeocodingLanguageKey);
        }

        [JsonRpcMethod(Idempotent = true)]
        public string GetSiteGeocoderAddressFormatTemplate(int appId)
        {
            return LocalizationFacade.GetSiteGeocoderAddressFormatTemplate(appId);
        }
        #endregion

        #region IService Members

        /// <summary>
        /// The service namespace and endpoint path under which the client reaches these methods.
        /// </summary>
        public override string Namespace
        {
            get { return "Localization";}
        }

        public override string Url
        {
            get { return "Services/Localization.ashx" ; }
        }

        /// <summary>
        /// Forwards the languages path so the facade can rebuild its resource cache for the
        /// application.
        /// </summary>
        [JsonRpcMethod]
        public void ResetResourceCache(int appId)
        {
            LocalizationFacade.ResetResourceCache(appId, ServerConfiguration.LanguagesAbsolutePath);
        }
        #endregion
    }
}
