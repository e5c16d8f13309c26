/*
 * Serves localization requests for one session: phrase books, language lists, creating, editing,
 * deleting and exporting custom languages, single key translations, measurement tables, time zones
 * and geocoder settings. Most public methods first resolve a Privitix.Directory.Session with
 * GetSession for an application id, then check or assert a named privilege on it. Each method then
 * creates a short-lived manager, reader or writer from the Privitix libraries to do the work.
 * Multi-record writes run inside an AutoTransaction that commits as its last step, and language
 * creation and UpdateLocalization then clear the LocaleFactory caches. Export walks a language's
 * modules and their three translation types into nested XML, with the small Element helper closing
 * tags in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Privitix.Configuration;
using Privitix.Localization;
using Privitix.Serialization;
using Privitix.Web.Services;
using Lang = Privitix.Localization.Language;
using TimeZone = Privitix.Localization.TimeZone;

namespace WelmeRel.Online.Services.Directory
{
    public class LocalizationFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Set once in the constructor and readonly afterwards; within this class it is read only
        /// by the GetSessionID override.
        /// </summary>
        private readonly int _iSessionID = 0;

        public LocalizationFacade(int iSessionID)
        {
            _iSessionID = iSessionID;
        }
        /// <summary>
        /// Gives the base class the session id passed to the constructor.
        /// </summary>
        protected override int GetSessionID
        {
            get
            {
                return _iSessionID;                                
            }
        }
        /// <summary>
        /// Works without a session: a fresh LanguageManager over strLangPath resolves the language
        /// for the given user and application, and the module indexer picks the entry whose client
        /// phrase dictionary is returned. No privilege is checked, unlike most other methods here.
        /// </summary>
        public Dictionary<string, string> GetPhraseBook(int iAppId, int iUserID, string strModules, string strLangPath)
        {            
            LanguageManager mgr = new LanguageManager(strLangPath);
            Lang lang = mgr.GetUserResource(iUserID, iAppId);
            
            return lang[strModules].Client.PhraseDictionary;                            
        }

        /// <summary>
        /// Takes the language from the locale the session already holds for iAppId, so strLangPath
        /// is only logged and not used to load anything.
        /// </summary>
        public Dictionary<string, string> GetPhraseBook(int iAppId, string strModules, string strLangPath)
        {
            // This is the only place the class logger is used.
            m_nlog.Debug("Enter iAppId = {0}, strModule = {1}, strLangPath = {2}", iAppId, strModules, strLangPath);

            Privitix.Directory.Session session = GetSession(iAppId);
            return session.Locale.Lang[strModules].Client.PhraseDictionary;
        }

        /// <summary>
        /// Returns whatever LanguageManager.GetResources yields for strPath, with no session or
        /// privilege check.
        /// </summary>
        public IEnumerable<Lang> GetLanguages(string strPath)
        {
            LanguageManager mgr = new LanguageManager(strPath);            
            return mgr.GetResources();
        }
        /// <summary>
        /// Also needs no session: the site language comes straight from a LanguageManager built on
        /// strPath.
        /// </summary>
        public Lang GetSiteLanguage(string strPath)
        {
            LanguageManager mgr = new LanguageManager(strPath);
            return mgr.GetSiteResource();
        }        
        /// <summary>
        /// The user and application come from the session, so a caller can only get the language of
        /// the signed-in user, unlike the first GetPhraseBook overload.
        /// </summary>
        public Lang GetUserLanguage(string strPath, int iAppId)
        {
            Privitix.Directory.Session session = GetSession(iAppId);

            LanguageManager mgr = new LanguageManager(strPath);              
            return mgr.GetUserResource(session.User, session.Application);
        }

        /// <summary>
        /// Iterator method: because of yield return, GetSession and the reader query run only when
        /// the caller starts enumerating, so an error from either surfaces at the first MoveNext
        /// and not at this call. A language is kept only if the session holds _EditLanguage for
        /// that language's ID.
        /// </summary>
        public IEnumerable<Privitix.Localization.LanguageEntry> GetUserEditableLanguages(int appId)
        {
            Privitix.Directory.Session session = GetSession(appId);

            foreach (LanguageEntry lang in new LanguageReader().GetLanguages())
                if (session.CheckApplicationPrivilege("_EditLanguage", lang.ID))
                    yield return lang;
        }

        /// <summary>
        /// Same filtering as GetUserLanguages, also with _UseLanguage, but it starts from
        /// GetServerLanguages instead of GetLanguages.
        /// </summary>
        public IEnumerable<Privitix.Localization.LanguageEntry> GetUserSystemLanguages(int appId)
        {
            Privitix.Directory.Session session = GetSession(appId);

            foreach (LanguageEntry lang in new LanguageReader().GetServerLanguages())
                if (session.CheckApplicationPrivilege("_UseLanguage", lang.ID))
                    yield return lang;
        }

        /// <summary>
        /// Deferred like the other iterators; each language from GetLanguages is yielded only if
        /// _UseLanguage holds for its ID.
        /// </summary>
        public IEnumerable<Privitix.Localization.LanguageEntry> GetUserLanguages(int appId)
        {
            Privitix.Directory.Session session = GetSession(appId);

            foreach (LanguageEntry lang in new LanguageReader().GetLanguages())
                if (session.CheckApplicationPrivilege("_UseLanguage", lang.ID))
                    yield return lang;
        }
        /// <summary>
        /// The caller supplies only the GUID; the privilege check uses the ID of the stored
        /// language found for it, and the pairs come from a LanguageManager built on strLangPath.
        /// </summary>
        public IEnumerable<CustomTranslation> GetAllKeysTranslationPairs(int iAppID, string strLangPath, System.Guid guid)
        {
            Privitix.Directory.Session session = GetSession(iAppID);
            LanguageReader reader = new LanguageReader();
            LanguageEntry entry = reader.GetLanguageByGuid(guid);
            session.AssertApplicationPrivilege("_EditLanguage", entry.ID);
            LanguageManager mgr = new LanguageManager(strLangPath);
            return mgr.GetAllKeysTranslationPairs(entry);
        }        
        /// <summary>
        /// Writes a full XML export of one language to textWriter and returns the language name.
        /// bLocal reports the entry's Local flag, which CreateNewLanguage sets on languages it
        /// creates.
        /// </summary>
        public string ExportTranslatedLanguage(int appId, TextWriter textWriter, System.Guid guid, out bool bLocal)
        {
            Privitix.Directory.Session session = GetSession(appId);
            LanguageReader reader = new LanguageReader();
            LanguageEntry entry = reader.GetLanguageByGuid(guid);
            session.AssertApplicationPrivilege("_EditLanguage", entry.ID);
            // As an out parameter, bLocal must be assigned before the method can return; it is set
            // after the privilege assertion and before any XML is written.
            bLocal = entry.Local;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(true);
            settings.Indent = true;
            // Disposing the XmlWriter flushes its output; every Element opened inside is disposed
            // first, so end tags come out in reverse order of opening.
            using (XmlWriter writer = XmlWriter.Create(textWriter, settings))
            {
                writer.WriteStartDocument();
                // Attributes have to follow their start element before any child content, which is
                // why each attribute write comes before the nested Element blocks; XmlWriter
                // throws if an attribute is written after content.
                using (new Element(writer, "Language"))
                {
                    writer.WriteAttributeString("lng", entry.Name);
                    writer.WriteAttributeString("guid", entry.GUID.ToString());
                    writer.WriteAttributeString("basedon", entry.BasedOn.ToString());
                    writer.WriteAttributeString("enablecache", "true");
                    using (new Element(writer, "MetaData"))
                    {
                        writer.WriteElementString("Translator", entry.Author);
                        // The export date is today's UTC date in yyyy-MM-dd form, formatted under
                        // the session's culture.
                        writer.WriteElementString("DateTranslated",
                                                  DateTime.UtcNow.ToString("yyyy-MM-dd", session.Locale.CultureInfo));
                        writer.WriteElementString("Note", entry.Note);
                    }

                    using (new Element(writer, "Translation"))
                    {
                        using (new Element(writer, "Version"))
                        {
                            writer.WriteAttributeString("value", "99.0.0.0");
                            using (new Element(writer, "Modules"))
                            {
                                TranslationReader moduleReader = new TranslationReader();
                                // One Module element is written for each module name returned for
                                // this language. Each holds Client, Server and ClientServer
                                // sections in that fixed order, and each section is filled by its
                                // own TranslationReader query for that type.
                                foreach (string strModule in moduleReader.GetModulesForLanguage(entry.ID))
                                {
                                    using (new Element(writer, "Module"))
                                    {
                                        writer.WriteAttributeString("name", strModule);
                                        using (new Element(writer, "Client"))
                                        {
                                            TranslationReader treader = new TranslationReader();
                                            foreach (TranslationEntry te in treader.GetTranslationsForModule(entry.ID, strModule, CustomTranslationType.Client, true))
                                            {
                                                using (new Element(writer, "Phrase"))
                                                {
                                                    writer.WriteAttributeString("key", te.KeyPhrase);
                                                    // WriteValue writes the translation as escaped
                                                    // element content, so markup characters in a phrase
                                                    // come out as entities and not as nested XML.
                                                    writer.WriteValue(te.Translation);
                                                }
                                            }
                                        }
                                        using (new Element(writer, "Server"))
                                        {
                                            TranslationReader treader = new TranslationReader();
                                            foreach (TranslationEntry te in treader.GetTranslationsForModule(entry.ID, strModule, CustomTranslationType.Server, true))
                                            {
                                                using (new Element(writer, "Phrase"))
                                                {
                                                    writer.WriteAttributeString("key", te.KeyPhrase);
                                                    writer.WriteValue(te.Translation);
                                                }
                                            }
                                        }

                                        using (new Element(writer, "ClientServer"))
                                        {
                                            TranslationReader treader = new TranslationReader();
                                            foreach (TranslationEntry te in treader.GetTranslationsForModule(entry.ID, strModule, CustomTranslationType.ClientServer, true))
                                            {
                                                using (new Element(writer, "Phrase"))
                                                {
                                                    writer.WriteAttributeString("key", te.KeyPhrase);
                                                    writer.WriteValue(te.Translation);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached after the using block has disposed the writer, so the XML output has been
            // flushed before the name is returned.
            return entry.Name;
        }

        /// <summary>
        /// Opens an element on construction and closes it on Dispose, so using blocks mirror the
        /// XML nesting. It does not own the writer and never closes it.
        /// </summary>
        class Element : IDisposable
        {
            private XmlWriter m_writer;
            public Element(XmlWriter writer, string strName)
            {
                m_writer = writer;
                m_writer.WriteStartElement(strName);
            }
            public void Dispose()
            {
                m_writer.WriteEndElement();
            }
        } 
        /// <summary>
        /// Resolves the session and then clears the shared locale caches; no privilege is checked.
        /// </summary>
        public void UpdateLocalization(int appId)
        {
            Privitix.Directory.Session session = GetSession(appId);            
            ClearCache(session);
        }

        /// <summary>
        /// The privilege is checked before the language is looked up, so a caller without
        /// _SiteAdminUILogin gets AuthorizationException even for an unknown key.
        /// </summary>
        public void SetSiteLanguage(int iApplicationID, string strLangKey, string strPath)
        {
            if (!GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation. _SiteAdminUILogin required",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.
                        EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LanguageManager mgr = new LanguageManager(strPath);
            Lang lang = mgr.GetResource(strLangKey);

            // An unresolved key raises LocaleResourceNotFoundException instead of passing null on
            // to SetSiteResource.
            if (lang == null)
            {
                throw new Privitix.Directory.LocaleResourceNotFoundException(
                    "Language not found",
                    Privitix.Directory.LocaleResourceNotFoundException.PredefinedLangKeys.EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND);
            }
            mgr.SetSiteResource(lang);
        }

        /// <summary>
        /// Changes only the session's own user; it needs _ChangeLocalization and a language key
        /// that LanguageManager can resolve under strPath.
        /// </summary>
        public void SetUserLanguage(int iApplicationID, string strLangKey, string strPath)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);

            if (!session.CheckApplicationPrivilege("_ChangeLocalization"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation. Requires '_ChangeLocalization'",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LanguageManager mgr = new LanguageManager(strPath);
            
            Lang lang = mgr.GetResource(strLangKey);
            
            if (lang == null)
            {
                throw new Privitix.Directory.LocaleResourceNotFoundException(
                    "Language not found", 
                    Privitix.Directory.LocaleResourceNotFoundException.PredefinedLangKeys.EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND);
            }
            
            mgr.SetUserResource(lang, session.User);
        }

        /// <summary>
        /// Both managers are built from the same strPath and their caches are cleared with true.
        /// The language cache is cleared first, so an exception there leaves the measurement cache
        /// untouched.
        /// </summary>
        public void ResetResourceCache(int iApplicationID, string strPath)
        {
            if (!GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation. _SiteAdminUILogin required",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LanguageManager mgr = new LanguageManager(strPath);
            mgr.ClearResourceCache(true);

            MeasurementManager measurementMgr = new MeasurementManager(strPath);
            measurementMgr.ClearResourceCache(true);
        }
        
        /// <summary>
        /// Modifies the caller's entry in place: GUID, Local and ApplicationID are overwritten
        /// whatever the caller set, and the new GUID is returned. BasedOn must equal the GUID of a
        /// server language. For example, a BasedOn not found in GetServerLanguages throws before
        /// any write.
        /// </summary>
        public Guid CreateNewLanguage(int appId, LanguageEntry entry)
        {
            Privitix.Directory.Session session = GetSession(appId);
            session.AssertApplicationPrivileges(new string[] {"_CreateLanguage"});            
            using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
            {
                LanguageReader reader = new LanguageReader();
                if (!BasedOnLanguageExists(entry.BasedOn, reader.GetServerLanguages()))
                    throw new LocalizationException("Based on language, " + entry.BasedOn +", doesn't exist");
                LanguageWriter writer = new LanguageWriter();
                // A new GUID is made on every call, so calling twice with the same entry object
                // creates two languages.
                entry.GUID = System.Guid.NewGuid();
                entry.Local = true;
                entry.ApplicationID = appId;
                writer.Entry = entry;
                writer.Update();
                // Commit is reached only when nothing earlier in the block threw; the cache is
                // cleared after the transaction block has ended.
                transaction.Commit();
            }
            ClearCache(session);
            return entry.GUID;
        }        

        /// <summary>
        /// Only Name, BasedOn, Author and Note are copied from the caller's entry; the stored ID,
        /// Local flag and application stay as loaded. The entry's GUID only selects which language
        /// is changed.
        /// </summary>
        public void ModifyLanguage(int appId, LanguageEntry entry)
        {
            Privitix.Directory.Session session = GetSession(appId);
            using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
            {
                LanguageReader reader = new LanguageReader();
                LanguageEntry modLang = reader.GetLanguageByGuid(entry.GUID);                
                if (modLang == null)
                    throw new LocalizationException("Language " + entry.GUID +" doesn't exist");
                // Checked after the null test and against the stored ID, so an unknown GUID
                // reports a missing language and not an authorization error.
                session.AssertApplicationPrivilege("_EditLanguage", modLang.ID);
                // Only languages with Local set can be changed; CreateNewLanguage is where Local
                // is set to true.
                if (!modLang.Local)
                    throw new LocalizationException("Modifying original languages is not permitted");
                if (!BasedOnLanguageExists(entry.BasedOn, reader.GetServerLanguages()))
                    throw new LocalizationException("Based on language, " + entry.BasedOn + ", doesn't exist");

                modLang.Name = entry.Name;
                modLang.BasedOn = entry.BasedOn;
                modLang.Author = entry.Author;
                modLang.Note = entry.Note;                
                LanguageWriter writer = new LanguageWriter();
                // The writer is loaded with the stored ID and then given the modified entry before
                // Update. Unlike CreateNewLanguage, no cache is cleared afterwards.
                writer.LoadByID(modLang.ID);
                writer.Entry = modLang;
                writer.Update();
                transaction.Commit();
            }
        }

        /// <summary>
        /// The language is loaded before the privilege checks because the per-language
        /// _EditLanguage check needs writer.ID. Both _DeleteLanguage and _EditLanguage for that ID
        /// are needed. No transaction or cache clearing is used here.
        /// </summary>
        public void DeleteLanguage(int appID, System.Guid guid)
        {
            Privitix.Directory.Session session = GetSession(appID);
            LanguageWriter writer = new LanguageWriter();
            writer.LoadLanguage(guid);
            session.AssertApplicationPrivileges(new string[]{"_DeleteLanguage"});
            session.AssertApplicationPrivilege("_EditLanguage", writer.ID);
            // A language without Local keeps its record and loses only its translations; a local
            // one is marked with Remove and Update then persists the removal.
            if (!writer.Local)
            {
                writer.ClearTranslationsFromLanguage();
            }
            else
            {
                writer.Remove();
                writer.Update();
            }
        }

        /// <summary>
        /// Sets, clears or ignores one key's translation for the language found by GUID. The lookup
        /// uses the language ID, key, module and both flags. A new key gets its fields and a type
        /// from the flags: both true gives ClientServer, only bClient gives Client, and any other
        /// pair, including both false, gives Server.
        /// </summary>
        public void UpdateKeyTranslationPair(int appId, System.Guid guid, string strKey, string strTranslation, 
            string strModule, bool bClient, bool bServer)        
        {
            Privitix.Directory.Session session = GetSession(appId);
            LanguageReader languageReader = new LanguageReader();
            LanguageEntry entry = languageReader.GetLanguageByGuid(guid);
            session.AssertApplicationPrivilege("_EditLanguage", entry.ID);            
            TranslationWriter writer = new TranslationWriter();            
            writer.LoadTranslation(entry.ID, strKey, strModule, bClient, bServer);
            if (writer.IsNew)
            {
                writer.KeyPhrase = strKey;
                writer.LanguageID = entry.ID;
                writer.Module = strModule;
                if (bClient && bServer)
                    writer.Type = CustomTranslationType.ClientServer;
                else if (bClient)
                    writer.Type = CustomTranslationType.Client;
                else
                    writer.Type = CustomTranslationType.Server;
            }
            // Three outcomes. Empty text for a key not yet stored writes nothing. Empty text for a
            // stored key removes it. Any other text is stored, creating or updating the key, and
            // Update runs for the last two cases.
            if (strTranslation.Equals("") && writer.IsNew)  // No translation
			{
				return;
			}
			else if (strTranslation.Equals(""))  // empty translation
			{
				writer.Remove();
			}
			else
            {
				writer.Translation = strTranslation;
			}
			writer.Update();            
        }

        /// <summary>
        /// Adds a key that must not exist yet. The key, translation and module must each be
        /// non-null and non-empty, checked before the transaction starts. strLangGuid goes through
        /// the Guid constructor, which throws FormatException on a malformed value.
        /// </summary>
        public void CreateNewKey(int appId, string strLangGuid, string strKeyPhrase, string strTranslation, string strModule, bool bClient, bool bServer)
        {
            Privitix.Directory.Session session = GetSession(appId);
            if (strKeyPhrase == null || strKeyPhrase == "" || strTranslation == null || strTranslation == "" ||
                    strModule == null || strModule == "")
            {
                throw new ArgumentException("Arguments cannot be null or empty");
            }
            using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
            {
                LanguageReader reader = new LanguageReader();
                LanguageEntry entry = reader.GetLanguageByGuid(new Guid(strLangGuid));
                if (entry == null)
                {
                    throw new LocalizationException("Invalid Language");
                }
                session.AssertApplicationPrivilege("_EditLanguage", entry.ID);
                TranslationWriter writer = new TranslationWriter();
                // The lookup passes bClient and bServer as given. An ID of 0 means no stored key
                // was found.
                writer.LoadTranslation(entry.ID, strKeyPhrase, strModule, bClient, bServer);
                if (writer.ID == 0)
                {
                    // Same flag mapping as UpdateKeyTranslationPair: both flags give ClientServer,
                    // bClient alone gives Client, anything else gives Server.
                    if (bClient && bServer)
                        writer.Type = CustomTranslationType.ClientServer;
                    else if (bClient)
                        writer.Type = CustomTranslationType.Client;
                    else
                        writer.Type = CustomTranslationType.Server;

                    writer.KeyPhrase = strKeyPhrase;
                    writer.LanguageID = entry.ID;
                    writer.Module = strModule;
                    writer.Translation = strTranslation;
                    writer.Update();
                }
                else
                {
                    // An existing key raises LocalizationException with the bare text
                    // KEY_BUNDLE_EXISTS, and Commit is never reached.
                    throw new LocalizationException("KEY_BUNDLE_EXISTS");
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Builds four categories in fixed order: three client categories with hard-coded module
        /// names, then one server category filled from the report definitions the reader returns
        /// for appId. The report category is added even when the reader yields no modules.
        /// </summary>
        public List<ModuleCategory> GetModulesForKeyCreation(int appId)
        {
            Privitix.Directory.Session session = GetSession(appId);

            List<ModuleCategory> modules = new List<ModuleCategory>();

            ModuleCategory vtModules = new ModuleCategory("Vehicle Tracker", CustomTranslationType.Client);
            vtModules.AddModule("VehicleTracker");
            vtModules.AddModule("Mobile");
            modules.Add(vtModules);

            ModuleCategory variables = new ModuleCategory("Variables", CustomTranslationType.Client);            
            variables.AddModule("GenericComponents");
            modules.Add(variables);

            ModuleCategory names = new ModuleCategory("Names", CustomTranslationType.Client);

            names.AddModule("Reporting");
            modules.Add(names);

            ModuleCategory reports = new ModuleCategory("Report definitions",
                                                        CustomTranslationType.Server);
            ReportModuleReader reader = new ReportModuleReader();
            foreach (string module in reader.GetReportDefinitionByApplication(appId))
                reports.AddModule(module);
            modules.Add(reports);
            return modules;
        }

        /// <summary>
        /// Wraps all measurement tables known under strPath, using the same result name as the
        /// other serialization getters.
        /// </summary>
        public SerializationWrapper GetMeasurementTables(int iApplicationID, string strPath)
        {
            GetSession(iApplicationID);

            MeasurementManager mgr = new MeasurementManager(strPath);

            return new SerializationWrapper(mgr.GetResources(), "result");
        }

        /// <summary>
        /// Reads the measurement table already held by the session's locale instead of loading it
        /// from a path.
        /// </summary>
        public SerializationWrapper GetUserMeasurementTable(int iApplicationID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);

            SerializationWrapper result = new SerializationWrapper(session.Locale.Measurement, "result");            

            return result;
        }

        /// <summary>
        /// Follows the same steps as SetUserLanguage for measurement tables: _ChangeLocalization is
        /// checked first, then the name must resolve, then the table is stored for the session's
        /// user.
        /// </summary>
        public void SetUserMeasurementTable(int iApplicationID, string strMeasurementName, string strPath)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);

            if (!session.CheckApplicationPrivilege("_ChangeLocalization"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation. Requires '_ChangeLocalization'", 
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            MeasurementManager mgr = new MeasurementManager(strPath);
            MeasurementTable mt = mgr.GetResource(strMeasurementName);

            if (mt == null)
            {
                throw new Privitix.Directory.LocaleResourceNotFoundException(
                    "Measurement table not found", 
                    Privitix.Directory.LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
            }

            mgr.SetUserResource(mt, session.User);
        }

        /// <summary>
        /// Needs no session: LocaleFactory builds the site locale from strPath, and only its
        /// measurement table is returned.
        /// </summary>
        public SerializationWrapper GetSiteMeasurementTable(string strPath)
        {
            Privitix.Localization.Locale locale = LocaleFactory.CreateLocale(strPath);

            SerializationWrapper result = new SerializationWrapper(locale.Measurement, "result");            

            return result;            
        }

        /// <summary>
        /// Needs _SiteAdminUILogin, checked before the table name is resolved under strPath.
        /// </summary>
        public void SetSiteMeasurementTable(int iApplicationID, string strMeasurementName, string strPath)
        {
            if (!GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation. _SiteAdminUILogin required",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            MeasurementManager mgr = new MeasurementManager(strPath);
            MeasurementTable mt = mgr.GetResource(strMeasurementName);         

            if (mt == null)
            {
                throw new Privitix.Directory.LocaleResourceNotFoundException(
                    "Measurement table not found",
                    Privitix.Directory.LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
            }

            mgr.SetSiteResource(mt);
        }

        /// <summary>
        /// GetTimeZone, GetTimeZoneDescriptions and GetSiteTimeZone need no session. Unlike the
        /// setters, this wraps whatever GetResource returns for strName without raising a not-found
        /// exception.
        /// </summary>
        public SerializationWrapper GetTimeZone(string strName)
        {
            TimeZoneManager mgr = new TimeZoneManager();
            return new SerializationWrapper(mgr.GetResource(strName), "result");
        }

        public SerializationWrapper GetTimeZoneDescriptions()
        {
            TimeZoneManager mgr = new TimeZoneManager();
            return new SerializationWrapper(mgr.GetZoneTab(), "result");
        }

        /// <summary>
        /// Reads the zone from the session's locale, not from TimeZoneManager.
        /// </summary>
        public SerializationWrapper GetUserTimeZone(int iApplicationID)
        {
            Privitix.Localization.Locale locale = GetSession(iApplicationID).Locale;            

            SerializationWrapper result = new SerializationWrapper(locale.TimeZone, "result");            

            return result;            
        }

        /// <summary>
        /// Asks TimeZoneManager for the zone stored for the session's own application.
        /// </summary>
        public SerializationWrapper GetApplicationTimeZone(int iApplicationID)
        {
            TimeZoneManager mgr = new TimeZoneManager();
            
            TimeZone tz = mgr.GetApplicationResource(GetSession(iApplicationID).Application);            

            SerializationWrapper result = new SerializationWrapper(tz, "result");            

            return result;
        }

        /// <summary>
        /// Lets a site administrator read another application's zone: the session is resolved for
        /// iSessionApplicationID and must hold _SiteAdminUILogin, while the lookup uses
        /// iApplicationID.
        /// </summary>
        public SerializationWrapper GetApplicationTimeZoneByApplicationID(int iSessionApplicationID, int iApplicationID)
        {
            Privitix.Directory.Session objSession = GetSession(iSessionApplicationID);
            objSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

            TimeZoneManager tzManager = new TimeZoneManager();

            TimeZone tz = tzManager.GetApplicationResource(iApplicationID);

            SerializationWrapper result = new SerializationWrapper(tz, "result");

            return result;
        }

        public SerializationWrapper GetSiteTimeZone()
        {
            TimeZoneManager mgr = new TimeZoneManager();
            
            TimeZone tz = mgr.GetSiteResource();
            SerializationWrapper result = new SerializationWrapper(tz, "result");            

            return result;
        }

        /// <summary>
        /// Without _SetApplicationTimeZone the method returns with no change and no exception,
        /// unlike SetSiteTimeZone, which throws. The zone is stored for session.ApplicationID, the
        /// application of the resolved session.
        /// </summary>
        public void SetApplicationTimeZone(int iApplicationID, string strFullName)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_SetApplicationTimeZone"))
            {
                TimeZoneManager mgr = new TimeZoneManager();
                TimeZone tz = mgr.GetResource(strFullName);

                if (tz == null)
                {
                    throw new Privitix.Directory.LocaleResourceNotFoundException(
                        "TimeZone not found: " + strFullName,
                        Privitix.Directory.LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
                }

                mgr.SetApplicationResource(tz, session.ApplicationID);
            }
        }

        /// <summary>
        /// Needs _SetSiteTimeZone; the failure message includes session.User through string.Format.
        /// </summary>
        public void SetSiteTimeZone(int iApplicationID, string strFullName)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);

            if (!session.CheckApplicationPrivilege("_SetSiteTimeZone"))
            {
                throw new AuthorizationException(string.Format(
                    "User: {0} have insufficient rights to change TimeZone", session.User));
            }
            TimeZoneManager mgr = new TimeZoneManager();
            TimeZone tz = mgr.GetResource(strFullName);

            if (tz == null)
            {
                throw new Privitix.Directory.LocaleResourceNotFoundException(
                    "TimeZone not found: " + strFullName,
                    Privitix.Directory.LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
            }
            mgr.SetSiteResource(tz);
        }

        /// <summary>
        /// The geocoder setters share a pattern: the privilege gates the change, and a missing
        /// privilege leaves the setting as it was without an exception. Application setters need
        /// _EditApplicationSetting and pass iApplicationID, while site setters need
        /// _EditSiteSetting and pass only the value.
        /// </summary>
        public void SetApplicationGeocoderLanguageKey(int iApplicationID, string strGeocodingLanguageKey)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditApplicationSetting"))
            {
                Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
                gf.SetApplicationGeocoderLanguageKey(iApplicationID, strGeocodingLanguageKey);
            }
        }

        /// <summary>
        /// The geocoder getters resolve a session but check no privilege before reading through a
        /// new GeocoderFactory.
        /// </summary>
        public String GetApplicationGeocoderLanguageKey(int iApplicationID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);            
            Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
            return gf.GetApplicationGeocoderLanguageKey(iApplicationID); 
        }

        public void SetSiteGeocoderLanguageKey(int iApplicationID, string strGeocodingLanguageKey)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditSiteSetting"))
            {
                Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
                gf.SetSiteGeocoderLanguageKey(strGeocodingLanguageKey);
            }
        }
        public String GetSiteGeocoderLanguageKey(int iApplicationID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            
            Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
            return gf.GetSiteGeocoderLanguageKey();
        }

        public void SetApplicationGeocoderAddressFormatTemplate(int iApplicationID, string strAddressFormatTemplate)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditApplicationSetting"))
            {
                Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
                gf.SetApplicationGeocoderAddressFormatTemplate(iApplicationID, strAddressFormatTemplate);
            }
        }

        public String GetApplicationGeocoderAddressFormatTemplate(int iApplicationID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
            return gf.GetApplicationGeocoderAddressFormatTemplate(iApplicationID);
        }

        public void SetSiteGeocoderAddressFormatTemplate(int iApplicationID, string strAddressFormatTemplate)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);
            if (session.CheckApplicationPrivilege("_EditSiteSetting"))
            {
                Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
                gf.SetSiteGeocoderAddressFormatTemplate(strAddressFormatTemplate);
            }
        }

        public String GetSiteGeocoderAddressFormatTemplate(int iApplicationID)
        {
            Privitix.Directory.Session session = GetSession(iApplicationID);

            Privitix.Geo.Geocoding.GeocoderFactory gf = new Privitix.Geo.Geocoding.GeocoderFactory();
            return gf.GetSiteGeocoderAddressFormatTemplate();
        }

        /// <summary>
        /// Compares basedOn with each entry's GUID in one pass and stops at the first match; an
        /// empty sequence gives false.
        /// </summary>
        private bool BasedOnLanguageExists(Guid basedOn, IEnumerable<LanguageEntry> mLang)
        {
            foreach (LanguageEntry entry in mLang)
            {
                if (basedOn == entry.GUID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the LocaleFactory resource caches through its static method; used after language
        /// creation and by UpdateLocalization.
        /// </summary>
        private void ClearCache(Privitix.Directory.Session session)
        {            
            LocaleFactory.ClearResourceCaches();
        }

        /// <summary>
        /// Static, so one logger serves every instance of the facade.
        /// </summary>
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
