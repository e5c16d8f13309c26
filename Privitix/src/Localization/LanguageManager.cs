/*
 * Loads the .lang files under the resource path into Language objects and builds the full language
 * list. RescanResources first calls RescanResourcesFromFiles, which merges files that share a GUID
 * and fills gaps in every non-English language from English. It then registers file languages that
 * have no database row, granting role tags access to them, and overlays the translations stored in
 * the database. Last, it appends the database-only local languages, each copied from its base file
 * language. Separate methods build flat key/translation lists for editing custom translations, and
 * ExportLanguage writes a Language back out as XML.
 */
using Privitix.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Privitix.Localization
{
    /// <summary>
    /// Manages the available languages and their translations.
    /// </summary>
    public class LanguageManager : LocaleManager<Language, LanguageFile>
    {
        #region Private static variables

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        #endregion Private static variables

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageManager"/> class.
        /// </summary>
        /// <param name="strResourcePath">The string resource path.</param>
        public LanguageManager( string strResourcePath )
            : base( strResourcePath )
        {
        }

        /// <summary>
        /// Gets the file search string.
        /// </summary>
        /// <value>The file search string.</value>
        protected override string FileSearchString
        {
            get
            {
                // Only files matching this pattern under ResourcePath are read. Both
                // RescanResourcesFromFiles and RescanResourcesForCustomTranslations pass it to
                // FindFiles.
                return "*.lang";
            }
        }

        /// <summary>
        /// Gets the name of the default resource.
        /// </summary>
        /// <value>The name of the default resource.</value>
        protected override string DefaultResourceName
        {
            get
            {
                // The default is named by the English GUID string, not by a display name, so it
                // matches the GUID-keyed languages that the rescans build.
                return Language.EnglishGUID.ToString();
            }
        }

        /// <summary>
        /// Gets the user resource settings key.
        /// </summary>
        /// <value>The user resource settings key.</value>
        protected override string UserResourceSettingsKey
        {
            get
            {
                // ApplicationResourceSettingKey and SiteResourceSettingKey below return this same
                // key.
                return SettingsKeys.LANGUAGE;
            }
        }

        /// <summary>
        /// Gets the application resource setting key.
        /// </summary>
        /// <value>The application resource setting key.</value>
        protected override string ApplicationResourceSettingKey
        {
            get
            {
                return SettingsKeys.LANGUAGE;
            }
        }

        /// <summary>
        /// Gets the site resource setting key.
        /// </summary>
        /// <value>The site resource setting key.</value>
        protected override string SiteResourceSettingKey
        {
            get
            {
                return SettingsKeys.LANGUAGE;
            }
        }

        /// <summary>
        /// Creates the fallback resource.
        /// </summary>
        /// <returns></returns>
        protected override Language CreateFallbackResource()
        {
            // The fallback is a Language made by the parameterless constructor; nothing is loaded
            // from a file for it.
            return new Language();
        }

        /// <summary>
        /// Rescans the resources.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Language> RescanResources()
        {
            // The file results are copied into a list because they are used twice. They are looped
            // over here, then handed to GetLocalLanguagesResources as the pool of base languages.
            // The Language objects in it are the same instances that get the database overlay
            // below, so local languages later copy the overlaid phrases.
            List<Language> LanguagesFromFiles = new List<Language>( RescanResourcesFromFiles() );
            List<Language> result = new List<Language>();

            foreach ( Language language in LanguagesFromFiles )
            {
                // Loading by GUID tells whether the database already holds this file language; if
                // LanguageName is still null afterwards, no row was found and the language is
                // registered below.
                LanguageWriter writer = new LanguageWriter();
                writer.LoadLanguage( language.GUID );

                if ( writer.LanguageName == null )
                {
                    // The language row and every role tag change sit inside one AutoTransaction
                    // and are committed together by the single Commit call at the end of the
                    // block.
                    using ( Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction() )
                    {
                        writer.LanguageGuid = language.GUID;
                        writer.ApplicationID = 0; //Application 0 is always the server.
                        writer.Author = "System";
                        // A file language registered here always records English as its base and
                        // is marked not local.
                        writer.BasedOn = Language.EnglishGUID;
                        writer.LanguageName = language.DisplayName;
                        writer.Local = false;

                        // Update runs before writer.ID is copied into the access-restriction entry
                        // below, so that entry takes the ID the writer holds after saving.
                        writer.Update();

                        Privitix.Directory.Security.RoleTagReader reader = new Privitix.Directory.Security.RoleTagReader();
                        // Each role tag writer type returned here is granted the _UseLanguage
                        // privilege, restricted to this one language.
                        IEnumerable<int> roletagwriterTypes = reader.GetRoleTagWriterTypeIDsForVehicleTracker();

                        Privitix.Directory.Security.PrivilegeManager privilegeManager = new Privitix.Directory.Security.PrivilegeManager();
                        // The privilege is looked up once by name and reused for every role tag in
                        // the loop.
                        Privitix.Directory.Security.Privilege privilege = privilegeManager.GetPrivilege( "_UseLanguage" );

                        // The entry carries only the ID and name of the new language; it serves as
                        // the target of each access restriction.
                        LanguageEntry entry = new LanguageEntry();
                        entry.ID = writer.ID;
                        entry.Name = writer.LanguageName;

                        foreach ( int roleID in roletagwriterTypes )
                        {
                            Privitix.Directory.Security.RoleTagWriter roletag = new Privitix.Directory.Security.RoleTagWriter();
                            roletag.LoadByID( roleID );

                            // For each role the order is add the privilege, restrict it to this
                            // language, then Update to save both changes.
                            roletag.AddPrivilege( privilege );

                            roletag.AddAccessRestriction( privilege, entry );

                            roletag.Update();
                        }
                        // Commit comes only after all role tags have been updated; an exception
                        // earlier in the block skips it.
                        transaction.Commit();
                    }
                }

                // This overlay runs for every file language, new or already registered:
                // translations stored in the database replace or extend the phrases loaded from
                // files.
                TranslationReader reader2 = new TranslationReader();
                IEnumerable<TranslationEntry> entries = reader2.GetTranslationsForLanguage( writer.ID );

                foreach ( TranslationEntry entry in entries )
                {
                    // The client and server tests are separate ifs, so a ClientServer entry lands
                    // in both dictionaries. Example: Module "Reports", KeyPhrase "Title", type
                    // ClientServer, with no "Reports" module yet. The client branch creates the
                    // module holding only the client phrase. The server branch then finds that
                    // module and adds the server phrase to it.
                    if ( entry.Type == CustomTranslationType.Client || entry.Type == CustomTranslationType.ClientServer )
                    {
                        // Within a known module, an existing key is overwritten and a new key is
                        // added, so the database text wins over the file text.
                        if ( language.Modules.ContainsKey( entry.Module ) )
                        {
                            if ( language.Modules[entry.Module].Client.PhraseDictionary.ContainsKey( entry.KeyPhrase ) )
                            {
                                language.Modules[entry.Module].Client.PhraseDictionary[entry.KeyPhrase] = entry.Translation;
                            }
                            else
                            {
                                language.Modules[entry.Module].Client.PhraseDictionary.Add( entry.KeyPhrase, entry.Translation );
                            }
                        }
                        else
                        {
                            Language.Module newModule = new Language.Module( entry.Module );
                            newModule.Client.PhraseDictionary.Add( entry.KeyPhrase, entry.Translation );
                            language.Modules.Add( entry.Module, newModule );
                        }
                    }

                    if ( entry.Type == CustomTranslationType.Server || entry.Type == CustomTranslationType.ClientServer )
                    {
                        if ( language.Modules.ContainsKey( entry.Module ) )
                        {
                            if ( language.Modules[entry.Module].Server.PhraseDictionary.ContainsKey( entry.KeyPhrase ) )
                            {
                                language.Modules[entry.Module].Server.PhraseDictionary[entry.KeyPhrase] = entry.Translation;
                            }
                            else
                            {
                                language.Modules[entry.Module].Server.PhraseDictionary.Add( entry.KeyPhrase, entry.Translation );
                            }
                        }
                        else
                        {
                            Language.Module newModule = new Language.Module( entry.Module );
                            newModule.Server.PhraseDictionary.Add( entry.KeyPhrase, entry.Translation );
                            language.Modules.Add( entry.Module, newModule );
                        }
                    }
                }

                // The language is added to the result only after the database overlay has been
                // applied to it.
                result.Add( language );
            }

            // Local languages are built only from file languages; they are appended after the file
            // languages and before the final sort.
            result.AddRange( GetLocalLanguagesResources( LanguagesFromFiles ) );

            // The final order is case-insensitive by DisplayName, which differs from the Name
            // ordering used inside RescanResourcesFromFiles.
            result.Sort( delegate (Language left,Language right)
            {
                return String.Compare( left.DisplayName, right.DisplayName, StringComparison.InvariantCultureIgnoreCase );
            } );

            return result;
        }

        /// <summary>
        /// Builds a new Language whose module and phrase dictionaries are fresh copies of those in
        /// lang. Filling the copy therefore leaves the base language unchanged. The name and GUID
        /// come from the database entry, not from the base.
        /// </summary>
        private Language m_copyLanguage( Language lang,LanguageEntry entry )
        {
            Dictionary<string,Language.Module> copyModules = new Dictionary<string,Language.Module>();

            // When no base language was found, lang is null and the new language starts with no
            // modules.
            if ( lang != null )
            {
                foreach ( KeyValuePair<string,Language.Module> item in lang.Modules )
                {
                    Language.Module newModule = new Language.Module( lang.Modules[item.Key].Name );
                    foreach ( KeyValuePair<string,string> translationItem in lang.Modules[item.Key].Client.PhraseDictionary )
                    {
                        newModule.Client.PhraseDictionary.Add( translationItem.Key,translationItem.Value );
                    }
                    foreach ( KeyValuePair<string,string> translationItem in lang.Modules[item.Key].Server.PhraseDictionary )
                    {
                        newModule.Server.PhraseDictionary.Add( translationItem.Key,translationItem.Value );
                    }

                    copyModules.Add( item.Key,newModule );
                }
            }

            return new Language( copyModules,entry.Name,entry.GUID );
        }

        /// <summary>
        /// For each local language in the database, this finds the file language whose GUID equals
        /// its BasedOn value. It copies that language and fills the copy with the local language's
        /// own stored translations.
        /// </summary>
        private List<Language> GetLocalLanguagesResources( List<Language> resources )
        {
            List<Language> localLanguages = new List<Language>();
            LanguageReader languageReader = new LanguageReader();

            foreach ( LanguageEntry localLanguage in languageReader.GetLocalLanguages() )
            {
                // Find returns null when no file language has the BasedOn GUID; m_copyLanguage
                // then produces an empty language.
                Language basedOnLanguage = resources.Find( delegate (Language lang)
                {
                    return lang.GUID == localLanguage.BasedOn;
                } );

                Language newLanguage = m_copyLanguage( basedOnLanguage,localLanguage );

                localLanguages.Add( m_fillLanguage( localLanguage,newLanguage ) );
            }

            return localLanguages;
        }

        /// <summary>
        /// Fills language with the stored translations of localLanguage, module by module, and
        /// returns the same instance. Client and server translations are fetched separately by
        /// type.
        /// </summary>
        private Language m_fillLanguage( LanguageEntry localLanguage,Language language )
        {
            TranslationReader reader = new TranslationReader();

            foreach ( string module in reader.GetModulesForLanguage( localLanguage.ID ) )
            {
                // A module the language already has keeps its phrases; stored translations
                // overwrite matching keys and add new ones.
                if ( language.Modules.ContainsKey( module ) )
                {
                    TranslationReader translationReader = new TranslationReader();

                    foreach ( TranslationEntry entry in translationReader.GetTranslationsForModule( localLanguage.ID,module,CustomTranslationType.Client ) )
                    {
                        if ( language.Modules[module].Client.PhraseDictionary.ContainsKey( entry.KeyPhrase ) )
                        {
                            language.Modules[module].Client.PhraseDictionary[entry.KeyPhrase] = entry.Translation;
                        }
                        else
                        {
                            language.Modules[module].Client.PhraseDictionary.Add( entry.KeyPhrase,entry.Translation );
                        }
                    }

                    foreach ( TranslationEntry entry in translationReader.GetTranslationsForModule( localLanguage.ID,module,CustomTranslationType.Server ) )
                    {
                        if ( language.Modules[module].Server.PhraseDictionary.ContainsKey( entry.KeyPhrase ) )
                        {
                            language.Modules[module].Server.PhraseDictionary[entry.KeyPhrase] = entry.Translation;
                        }
                        else
                        {
                            language.Modules[module].Server.PhraseDictionary.Add( entry.KeyPhrase,entry.Translation );
                        }
                    }
                }
                else
                {
                    // A module that only the database knows is built from the stored translations
                    // alone.
                    Language.Module newModule = new Language.Module( module );

                    TranslationReader translationReader = new TranslationReader();

                    foreach ( TranslationEntry entry in translationReader.GetTranslationsForModule( localLanguage.ID,module,CustomTranslationType.Client ) )
                    {
                        // Assigning through the indexer adds a key or overwrites it, so a repeated
                        // key phrase keeps the last translation read.
                        newModule.Client.PhraseDictionary[entry.KeyPhrase] = entry.Translation;
                    }

                    foreach ( TranslationEntry entry in translationReader.GetTranslationsForModule( localLanguage.ID,module,CustomTranslationType.Server ) )
                    {
                        newModule.Server.PhraseDictionary[entry.KeyPhrase] = entry.Translation;
                    }

                    language.Modules.Add( module,newModule );
                }
            }

            return language;
        }

        /// <summary>
        /// Rescans the resources from files.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Language> RescanResourcesFromFiles()
        {
            // Reads every .lang file and returns one Language per GUID, sorted by Name. When
            // English is present, English comes first in the unsorted list and every other
            // language gets English phrases for the keys it lacks.
            List<Language> results = new List<Language>();
            // Keying by GUID lets several files for the same language be merged into one Language.
            Dictionary<Guid, Language> resourceFiles = new Dictionary<Guid, Language>();

            foreach (string fileName in FindFiles(ResourcePath, FileSearchString))
            {
                Language lang = null;

                try
                {
                    LanguageFile loader = new LanguageFile();
                    lang = loader.LoadResource(fileName);

                    if (lang != null)
                    {
                        // A file without a GUID gets one derived from its display name before it
                        // is keyed, so it still gets its own dictionary slot.
                        if (lang.GUID == Guid.Empty)
                        {
                            CreateAndSetGuidFromDisplayName(lang);
                        }

                        // The first file for a GUID becomes the stored Language; each later file
                        // with that GUID is merged into it through its LanguageFiles.
                        if (!resourceFiles.ContainsKey(lang.GUID))
                        {
                            resourceFiles[lang.GUID] = lang;
                        }
                        else
                        {
                            resourceFiles[lang.GUID].Merge(lang.LanguageFiles);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A file that fails to load is logged and skipped; the loop carries on with
                    // the remaining files.
                    m_logger.Error("Error loading locale resource file = {0}", fileName);
                    m_logger.ErrorException("Error loading resource file", ex);
                }
            }

            // With no loadable files, the method returns an empty list.
            if (resourceFiles.Count > 0)
            {
                Language englishLang = null;

                if (resourceFiles.TryGetValue(Language.EnglishGUID, out englishLang))
                {
                    //English found. Adding english fallback phrases to all other languages
                    m_logger.Info("English language found. Adding fallback English phrases to all other languages.");
                    // English goes into the results unchanged; every other language is filled from
                    // it before being added.
                    results.Add(englishLang);
                    foreach (KeyValuePair<Guid, Language> nonEnglishLanguageKvp in resourceFiles)
                    {
                        if (nonEnglishLanguageKvp.Key != Language.EnglishGUID)
                        {
                            foreach (KeyValuePair<string, Language.Module> module in englishLang.Modules)
                            {
                                // A module missing entirely from the other language is copied over
                                // from English, with all its server and client phrases.
                                if ( !nonEnglishLanguageKvp.Value.Modules.ContainsKey( module.Key ) )
                                {
                                    // the module is missing need to add module and base translation.
                                    Language.Module newModule = new Language.Module( module.Key );
                                    nonEnglishLanguageKvp.Value.Modules.Add( newModule.Name,newModule );
                                    foreach ( KeyValuePair<string,string> item in module.Value.Server.PhraseDictionary )
                                    {
                                        nonEnglishLanguageKvp.Value.Modules[newModule.Name].Server.PhraseDictionary.Add( item.Key,item.Value );
                                    }
                                    foreach ( KeyValuePair<string,string> item in module.Value.Client.PhraseDictionary )
                                    {
                                        nonEnglishLanguageKvp.Value.Modules[newModule.Name].Client.PhraseDictionary.Add( item.Key,item.Value );
                                    }
                                    // The module just copied already has every English key, so the
                                    // key-by-key merge below is skipped.
                                    continue;
                                }

                                // Only server keys the language lacks take the English text; keys
                                // it already has keep their own translations.
                                foreach ( KeyValuePair<string,string> serverItem in module.Value.Server.PhraseDictionary )
                                {
                                    if ( !nonEnglishLanguageKvp.Value.Modules[module.Key].Server.PhraseDictionary.ContainsKey( serverItem.Key ) )
                                    {
                                        nonEnglishLanguageKvp.Value[module.Key].Server.PhraseDictionary[serverItem.Key] = serverItem.Value;
                                    }
                                }

                                // A missing client key first borrows the same key from the
                                // language's own server phrases, and only then falls back to
                                // English. Example: French has Server "Save" = "Enregistrer" but
                                // no Client "Save"; the French client phrase becomes
                                // "Enregistrer", not the English text.
                                foreach ( KeyValuePair<string,string> clientItem in module.Value.Client.PhraseDictionary )
                                {
                                    if ( !nonEnglishLanguageKvp.Value.Modules[module.Key].Client.PhraseDictionary.ContainsKey( clientItem.Key ) )
                                    {
                                        if ( nonEnglishLanguageKvp.Value.Modules[module.Key].Server.PhraseDictionary.ContainsKey( clientItem.Key ) )
                                        {
                                            nonEnglishLanguageKvp.Value.Modules[module.Key].Client.PhraseDictionary[clientItem.Key] = nonEnglishLanguageKvp.Value.Modules[module.Key].Server.PhraseDictionary[clientItem.Key];
                                        }
                                        else
                                        {
                                            nonEnglishLanguageKvp.Value.Modules[module.Key].Client.PhraseDictionary[clientItem.Key] = clientItem.Value;
                                        }
                                    }
                                }
                            }

                            // A language is added to the results only if no entry with its GUID is
                            // already there.
                            if ( !results.Exists( delegate (Language lang)
                            {
                                return lang.GUID == nonEnglishLanguageKvp.Key;
                            } ) )
                            {
                                results.Add( nonEnglishLanguageKvp.Value );
                            }
                        }
                    }
                }
                else
                {
                    //English not found. Using languages with no fallback
                    m_logger.Info("English language not found. Using languages with no fallback on English phrases.");
                    // Without English, every language is returned exactly as loaded and merged,
                    // with no fallback phrases.
                    results.AddRange(resourceFiles.Values);
                }
            }

            // This sorts by Name with string.CompareTo, which is culture-sensitive and case-aware.
            results.Sort(delegate (Language left, Language right) { return left.Name.CompareTo(right.Name); });
            return results;
        }

        /// <summary>
        /// File phrases come first, then FillCustomTranslations layers the database translations on
        /// top. The result holds one CustomTranslation per key/module pair.
        /// </summary>
        public IEnumerable<CustomTranslation> GetAllKeysTranslationPairs( LanguageEntry lEntry )
        {
            Dictionary<string,CustomTranslation> resources = RescanResourcesForCustomTranslations( lEntry );
            return FillCustomTranslations( resources,lEntry );
        }

        /// <summary>
        /// Makes three passes over database translations, in this order: English, the language
        /// named by BasedOn, then the language itself. Each entry is keyed as KeyPhrase + "_" +
        /// Module; for example "Title" in module "Reports" becomes "Title_Reports". Later passes
        /// can fill or override what earlier passes set, and the dictionary is changed in place.
        /// </summary>
        private IEnumerable<CustomTranslation> FillCustomTranslations( Dictionary<string,CustomTranslation> resources,LanguageEntry languageEntry )
        {
            TranslationReader reader = new TranslationReader();
            LanguageReader lReader = new LanguageReader();
            // When English has no database row, the English pass is skipped.
            LanguageEntry language = lReader.GetLanguageByGuid( Language.EnglishGUID );

            if ( language != null )
            {
                List<TranslationEntry> entries = new List<TranslationEntry>( reader.GetTranslationsForLanguage( language.ID ) );

                foreach ( TranslationEntry entry in entries )
                {
                    string composedKey = entry.KeyPhrase + "_" + entry.Module;

                    // A key missing from the files is added from the English database entry, with
                    // the final argument false, unlike the true used in the BasedOn pass.
                    if ( !resources.ContainsKey( composedKey ) )
                    {
                        CustomTranslation translation = new CustomTranslation( entry.KeyPhrase,entry.Translation,entry.Module,entry.Type,false );
                        resources.Add( composedKey,translation );
                    }
                    else if ( !resources[composedKey].IsTranslated && languageEntry.GUID != Language.EnglishGUID )
                    {
                        // The English database text becomes BasedOnTranslation only if the key is
                        // not yet translated and the language being edited is not English itself.
                        resources[composedKey].BasedOnTranslation = entry.Translation;
                    }
                }
            }

            // The BasedOn language is looked up in the database by GUID; if no row is found, this
            // pass is skipped.
            language = lReader.GetLanguageByGuid( languageEntry.BasedOn );

            if ( language != null )
            {
                List<TranslationEntry> entries = new List<TranslationEntry>( reader.GetTranslationsForLanguage( language.ID ) );

                foreach ( TranslationEntry entry in entries )
                {
                    string composedKey = entry.KeyPhrase + "_" + entry.Module;

                    if ( !resources.ContainsKey( composedKey ) )
                    {
                        CustomTranslation translation = new CustomTranslation( entry.KeyPhrase,entry.Translation,entry.Module,entry.Type,true );
                        resources.Add( composedKey,translation );
                    }
                    else if ( languageEntry.BasedOn != Language.EnglishGUID )
                    {
                        // When the base is not English, its stored text replaces
                        // BasedOnTranslation and marks the key as translated.
                        resources[composedKey].BasedOnTranslation = entry.Translation;
                        resources[composedKey].IsTranslated = true;
                    }
                }
            }

            // The language's own stored translations are applied last, so its UserTranslation
            // values hold regardless of what the base and English passes set.
            List<TranslationEntry> entries1 = new List<TranslationEntry>( reader.GetTranslationsForLanguage( languageEntry.ID ) );

            foreach ( TranslationEntry entry in entries1 )
            {
                string composedKey = entry.KeyPhrase + "_" + entry.Module;

                if ( resources.ContainsKey( composedKey ) )
                {
                    resources[composedKey].UserTranslation = entry.Translation;
                    resources[composedKey].IsTranslated = true;
                }
                else
                {
                    // A key known only to this language is added with an empty string as the
                    // second argument and its translation as the third.
                    CustomTranslation translation = new CustomTranslation( entry.KeyPhrase,"",entry.Translation,entry.Module,entry.Type,true );
                    resources.Add( composedKey,translation );
                }
            }

            // The dictionary's Values collection is returned directly.
            return resources.Values;
        }

        /// <summary>
        /// Builds the key/translation dictionary from .lang files only. Phrases from the base
        /// language, or from the language's own file when its base is English, go in first with
        /// flag true. English phrases are then added with flag false only for keys still missing.
        /// Only files for the base, for English, or for the language itself when it is not local
        /// are kept.
        /// </summary>
        private Dictionary<string,CustomTranslation> RescanResourcesForCustomTranslations( LanguageEntry lEntry )
        {
            Language english = null;
            Language basedLang = null;

            Dictionary<string,CustomTranslation> translationDic = new Dictionary<string,CustomTranslation>();
            Dictionary<Guid,Language> resourceFiles = new Dictionary<Guid,Language>();

            foreach ( string fileName in FindFiles( ResourcePath,FileSearchString ) )
            {
                Language lang = null;

                try
                {
                    LanguageFile loader = new LanguageFile();
                    lang = loader.LoadResource( fileName );

                    // As in RescanResourcesFromFiles, a file with no GUID gets one derived from
                    // its display name before the filter below compares GUIDs.
                    if ( lang.GUID == Guid.Empty )
                    {
                        CreateAndSetGuidFromDisplayName( lang );
                    }

                    if ( lang != null )
                    {
                        // Files for any other language are read but not kept.
                        if ( lang.GUID == lEntry.BasedOn || lang.GUID == Language.EnglishGUID || ( !lEntry.Local && lang.GUID == lEntry.GUID ) )
                        {
                            if ( !resourceFiles.ContainsKey( lang.GUID ) )
                            {
                                resourceFiles[lang.GUID] = lang;
                            }
                            else
                            {
                                resourceFiles[lang.GUID].Merge( lang.LanguageFiles );
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    m_logger.Error( "Error loading locale resource file = {0}",fileName );
                    m_logger.ErrorException( "Error loading resource file",ex );
                }
            }

            bool foundBasedOn = false;

            // When the base is English, the language's own file supplies the base phrases; when
            // the base is some other language, that language's file does.
            if ( lEntry.BasedOn != Language.EnglishGUID )
            {
                foundBasedOn = resourceFiles.TryGetValue( lEntry.BasedOn,out basedLang );
            }
            else
            {
                foundBasedOn = resourceFiles.TryGetValue( lEntry.GUID,out basedLang );
            }

            if ( foundBasedOn )
            {
                foreach ( KeyValuePair<string,Language.Module> module in basedLang.Modules )
                {
                    // Modules named "BuddyTracker" are left out of the dictionary, both here and
                    // in the English pass.
                    if ( module.Key != "BuddyTracker" )
                    {
                        foreach ( KeyValuePair<string,string> serverItem in module.Value.Server.PhraseDictionary )
                        {
                            // Trailing whitespace is trimmed from the key only in the composed
                            // dictionary key; the CustomTranslation keeps the key as read.
                            string composedKey = serverItem.Key.TrimEnd() + "_" + module.Key;

                            // Server phrases are entered first and overwrite any earlier entry
                            // with the same composed key.
                            CustomTranslation trans = new CustomTranslation( serverItem.Key,serverItem.Value,module.Key,CustomTranslationType.Server,true );

                            translationDic[composedKey] = trans;
                        }

                        foreach ( KeyValuePair<string,string> clientItem in module.Value.Client.PhraseDictionary )
                        {
                            string composedKey = clientItem.Key.TrimEnd() + "_" + module.Key;

                            // A client phrase whose key already has a server entry only widens
                            // that entry's Client type to ClientServer; the server text is kept.
                            if ( !translationDic.ContainsKey( composedKey ) )
                            {
                                CustomTranslation trans = new CustomTranslation( clientItem.Key,clientItem.Value,module.Key,CustomTranslationType.Client,true );

                                translationDic[composedKey] = trans;
                            }
                            else
                            {
                                translationDic[composedKey].Client = CustomTranslationType.ClientServer;
                            }
                        }
                    }
                }
            }
            else
            {
                m_logger.Info( "Based on language not found. Using languages with no fallback on Based on phrases." );
            }

            // English fills gaps only: a key already present from the base keeps its text and
            // flag, and at most has its type widened.
            if ( resourceFiles.TryGetValue( Language.EnglishGUID,out english ) )
            {
                // English translation found
                foreach ( KeyValuePair<string,Language.Module> module in english.Modules )
                {
                    if ( module.Key != "BuddyTracker" )
                    {
                        foreach ( KeyValuePair<string,string> serverItem in module.Value.Server.PhraseDictionary )
                        {
                            string composedKey = serverItem.Key.TrimEnd() + "_" + module.Key;
                            if ( !translationDic.ContainsKey( composedKey ) )
                            {
                                CustomTranslation trans = new CustomTranslation( serverItem.Key,serverItem.Value,module.Key,CustomTranslationType.Server,false );
                                translationDic[composedKey] = trans;
                            }
                            else
                            {
                                CustomTranslation trans = translationDic[composedKey];
                                // An English server phrase matching an existing entry that is not
                                // already Server-typed widens it to ClientServer. Example: the
                                // base gave "OK_Main" as Client, and English also has Server "OK"
                                // in module Main, so the entry becomes ClientServer.
                                if ( trans.Client != CustomTranslationType.Server )
                                {
                                    trans.Client = CustomTranslationType.ClientServer;
                                }
                            }
                        }

                        foreach ( KeyValuePair<string,string> clientItem in module.Value.Client.PhraseDictionary )
                        {
                            string composedKey = clientItem.Key.TrimEnd() + "_" + module.Key;
                            if ( !translationDic.ContainsKey( composedKey ) )
                            {
                                CustomTranslation trans = new CustomTranslation( clientItem.Key,clientItem.Value,module.Key,CustomTranslationType.Client,false );
                                translationDic[composedKey] = trans;
                            }
                            else
                            {
                                CustomTranslation trans = translationDic[composedKey];
                                // The same rule for English client phrases: an entry that is not
                                // already Client-typed becomes ClientServer.
                                if ( trans.Client != CustomTranslationType.Client )
                                {
                                    trans.Client = CustomTranslationType.ClientServer;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                m_logger.Info( "English language not found. Using languages with no fallback on English phrases." );
            }

            // Nothing in the returned dictionary comes from the database; FillCustomTranslations
            // adds that afterwards.
            return translationDic;
        }

        /// <summary>
        /// Creates the and set GUID from display name.
        /// </summary>
        /// <param name="language">The language.</param>
        public void CreateAndSetGuidFromDisplayName(Language language)
        {
            // A fixed namespace GUID, passed with the display name to CreateGuid.
            Guid languageSpaceGuid = new Guid("8692B5B8-1523-4E48-90EC-8EB911AA6921");

            language.GUID = Privitix.Templating.TemplateManager.CreateGuid(languageSpaceGuid, language.DisplayName);

            m_logger.Warn( "Language \"" + language.DisplayName + "\" has no GUID. Assigning GUID " + language.GUID + "." );

            // Every file merged into the language gets the same GUID, so the language and its
            // files agree.
            foreach ( LanguageFile file in language.LanguageFiles )
            {
                file.GUID = language.GUID;
            }
        }

        /// <summary>
        /// Exports the language.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="language">The language.</param>
        /// <param name="version">The version.</param>
        public void ExportLanguage(TextWriter textWriter, Language language, System.Version version)
        {
            // Exports with an empty translator and an empty note.
            ExportLanguage(textWriter, language, version, "", "");
        }

        /// <summary>
        /// Exports the language.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="language">The language.</param>
        /// <param name="version">The version.</param>
        /// <param name="strTranslator">The translator.</param>
        /// <param name="strNote">The note.</param>
        public void ExportLanguage(TextWriter textWriter, Language language, System.Version version, string strTranslator, string strNote)
        {
            // Writes one Language element holding metadata, then a version, then modules sorted by
            // name. Each module has Client, Server and ClientServer sections. A phrase key found
            // in only one dictionary goes under that side; a key found in both goes under
            // ClientServer once.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new System.Text.UTF8Encoding(true);
            settings.Indent = true;

            // Disposing the XmlWriter at the end of this block ends the document written to
            // textWriter.
            using ( XmlWriter xmlWriter = XmlWriter.Create( textWriter,settings ) )
            {
                xmlWriter.WriteStartDocument();
                // Each Element writes its start tag now and its end tag when its using block ends,
                // so the nesting of the using blocks sets the nesting of the XML.
                using ( new Element( xmlWriter,"Language" ) )
                {
                    // Attributes are written right after the start tag, before any child element,
                    // as XmlWriter requires.
                    xmlWriter.WriteAttributeString( "lng",language.DisplayName );
                    xmlWriter.WriteAttributeString( "guid",language.GUID.ToString() );
                    xmlWriter.WriteAttributeString( "enablecache","true" );

                    using ( new Element( xmlWriter,"MetaData" ) )
                    {
                        xmlWriter.WriteElementString( "Translator",strTranslator );
                        // The translation date is the current UTC date in yyyy-MM-dd form.
                        xmlWriter.WriteElementString( "DateTranslated",DateTime.UtcNow.ToString( "yyyy-MM-dd" ) );
                        xmlWriter.WriteElementString( "Note",strNote );
                    }

                    using ( new Element( xmlWriter,"Translation" ) )
                    {
                        using ( new Element( xmlWriter,"Version" ) )
                        {
                            xmlWriter.WriteAttributeString( "value",version.ToString() );

                            using ( new Element( xmlWriter,"Modules" ) )
                            {
                                // Modules are copied into a list and sorted by lower-cased name,
                                // so the output order does not depend on dictionary order.
                                List<KeyValuePair<string,Language.Module>> moduleList = new List<KeyValuePair<string,Language.Module>>();
                                foreach ( KeyValuePair<string,Language.Module> languageModule in language.Modules )
                                {
                                    moduleList.Add( languageModule );
                                }

                                moduleList.Sort( delegate (KeyValuePair<string,Language.Module> left,KeyValuePair<string,Language.Module> right)
                                {
                                    return left.Key.ToLower().CompareTo( right.Key.ToLower() );
                                } );

                                foreach ( KeyValuePair<string,Language.Module> module in moduleList )
                                {
                                    List<KeyValuePair<string,string>> clientphraselist = new List<KeyValuePair<string,string>>();
                                    List<KeyValuePair<string,string>> serverphraselist = new List<KeyValuePair<string,string>>();

                                    foreach ( KeyValuePair<string,string> item in module.Value.Client.PhraseDictionary )
                                    {
                                        clientphraselist.Add( item );
                                    }

                                    // Phrases are also sorted by lower-cased key within each
                                    // section.
                                    clientphraselist.Sort( delegate (KeyValuePair<string,string> left,KeyValuePair<string,string> right)
                                    {
                                        return left.Key.ToLower().CompareTo( right.Key.ToLower() );
                                    } );
                                    foreach ( KeyValuePair<string,string> item in module.Value.Server.PhraseDictionary )
                                    {
                                        serverphraselist.Add( item );
                                    }
                                    serverphraselist.Sort( delegate (KeyValuePair<string,string> left,KeyValuePair<string,string> right)
                                    {
                                        return left.Key.ToLower().CompareTo( right.Key.ToLower() );
                                    } );

                                    using ( new Element( xmlWriter,"Module" ) )
                                    {
                                        xmlWriter.WriteAttributeString( "name",module.Key );

                                        using ( new Element( xmlWriter,"Client" ) )
                                        {
                                            foreach ( KeyValuePair<string,string> item in clientphraselist )
                                            {
                                                // The Client section gets only keys that are absent
                                                // from the server dictionary.
                                                if ( !module.Value.Server.PhraseDictionary.ContainsKey( item.Key ) )
                                                {
                                                    using ( new Element( xmlWriter,"Phrase" ) )
                                                    {
                                                        xmlWriter.WriteAttributeString( "key",item.Key );
                                                        // A null phrase value is written as empty text.
                                                        xmlWriter.WriteValue( item.Value == null ? "" : item.Value );
                                                    }
                                                }
                                            }
                                        }
                                        using ( new Element( xmlWriter,"Server" ) )
                                        {
                                            foreach ( KeyValuePair<string,string> item in serverphraselist )
                                            {
                                                // The Server section gets only keys that are absent
                                                // from the client dictionary.
                                                if ( !module.Value.Client.PhraseDictionary.ContainsKey( item.Key ) )
                                                {
                                                    using ( new Element( xmlWriter,"Phrase" ) )
                                                    {
                                                        xmlWriter.WriteAttributeString( "key",item.Key );
                                                        xmlWriter.WriteValue( item.Value == null ? "" : item.Value );
                                                    }
                                                }
                                            }
                                        }
                                        using ( new Element( xmlWriter,"ClientServer" ) )
                                        {
                                            // A key present in both dictionaries is written once,
                                            // with the client value. Example: "Save" has client
                                            // "Sauver" and server "Enregistrer"; only "Sauver" is
                                            // written, and the server value is not exported.
                                            foreach ( KeyValuePair<string,string> item in clientphraselist )
                                            {
                                                if ( module.Value.Server.PhraseDictionary.ContainsKey( item.Key ) )
                                                {
                                                    using ( new Element( xmlWriter,"Phrase" ) )
                                                    {
                                                        xmlWriter.WriteAttributeString( "key",item.Key );
                                                        xmlWriter.WriteValue( item.Value == null ? "" : item.Value );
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
            }
        }

        /// <summary>
        /// Pairs a WriteStartElement with its WriteEndElement through IDisposable. Instances must
        /// be disposed in reverse order of creation, which nested using blocks guarantee.
        /// </summary>
        private class Element : IDisposable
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
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash code depends only on the runtime type, so every instance of the same type
            // returns the same value.
            return this.GetType().GetHashCode();
        }
    }
}
