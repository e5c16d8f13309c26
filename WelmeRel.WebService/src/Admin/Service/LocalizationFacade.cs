/*
 * Web-service methods for languages, translations, measurement tables, time zones and geocoder
 * settings. Most methods first resolve the caller's session with GetSession for the given
 * application ID and then check a named privilege, either through an Assert call or by testing
 * CheckApplicationPrivilege; which privilege and which style differ per method. Reads and writes
 * go through manager, reader and writer objects built per call, many of them rooted at a
 * caller-supplied resource path. Language and key creation and language edits run inside
 * AutoTransaction and reach Commit only after the checks inside the block pass. ClearCache runs
 * after a language is created and on UpdateLocalization, and ExportTranslatedLanguage builds its
 * nested XML with the Element helper.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.IO;
using System.Text;

using Privitix;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Geo.Geocoding;
using Privitix.Serialization;
using Privitix.Web;
using Privitix.Web.Services;
using TimeZone = Privitix.Localization.TimeZone;

namespace WelmeRel.Admin.Service
{
	public class LocalizationFacade : ServiceFacadeBase
	{
		#region Members
		// Note:NLog+NLogViewer. NLog is used for debuging.
		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
		#endregion
		#region Get Methods
		/// <summary>
		/// The session ID comes from the cookie on the current HTTP request, not from any method
		/// argument.
		/// </summary>
		protected override int GetSessionID
		{
			get
			{
				int iSessionID = SessionCookie.Get(HttpContext.Current).SessionID;
				return iSessionID;
			}
		}
		/// <summary>
		/// Unlike the overload below, this resolves no session: it loads the language for the given
		/// user and application IDs straight from the resource path, then returns the client-side
		/// phrases of the named module.
		/// </summary>
		public Dictionary<string, string> GetPhraseBook(int iAppId, int iUserID, string strModules, string strLangPath)
		{
			LanguageManager langManager = new LanguageManager(strLangPath);

			Language userLang = langManager.GetUserResource(iUserID, iAppId);

			return userLang[strModules].Client.PhraseDictionary;
		}

		/// <summary>
		/// Uses the language already attached to the session locale; strLangPath is only logged
		/// here.
		/// </summary>
		public Dictionary<string, string> GetPhraseBook(int iAppId, string strModules, string strLangPath)
		{
			m_logger.Debug("Enter iAppId = {0}, strModule = {1}, strLangPath = {2}", iAppId, strModules, strLangPath);
			Session session = GetSession(iAppId);
			return session.Locale.Lang[strModules].Client.PhraseDictionary;
		}

		public IEnumerable<Language> GetLanguages(string strPath)
		{
			return new LanguageManager(strPath).GetResources();
		}

		public Language GetSiteLanguage(string strPath)
		{
			return new LanguageManager(strPath).GetSiteResource();
		}

		public Language GetUserLanguage(string strPath, int iAppId)
		{
			Session session = GetSession(iAppId);
			LanguageManager langManager = new LanguageManager(strPath);
			return langManager.GetUserResource(session.User, session.Application);
		}

		/// <summary>
		/// Every stored language is filtered by _EditLanguage, checked per language ID, so two
		/// users can get different lists. Because this is an iterator, GetSession runs only when
		/// enumeration starts, not when the method is called.
		/// </summary>
		public IEnumerable<LanguageEntry> GetUserEditableLanguages(int appId)
		{
			Session session = GetSession(appId);
			LanguageReader reader = new LanguageReader();
			foreach (LanguageEntry entry in reader.GetLanguages())
			{
				if (session.CheckApplicationPrivilege("_EditLanguage", entry.ID))
					yield return entry;
			}
		}

		/// <summary>
		/// Same filter as GetUserLanguages, but over server languages only.
		/// </summary>
		public IEnumerable<LanguageEntry> GetUserSystemLanguages(int appId)
		{
			Session session = GetSession(appId);
			LanguageReader reader = new LanguageReader();
			foreach (LanguageEntry entry in reader.GetServerLanguages())
			{
				if (session.CheckApplicationPrivilege("_UseLanguage", entry.ID))
					yield return entry;
			}
		}

		/// <summary>
		/// Differs from GetUserEditableLanguages only in the privilege tested, _UseLanguage.
		/// </summary>
		public IEnumerable<LanguageEntry> GetUserLanguages(int appId)
		{
			Session session = GetSession(appId);
			LanguageReader reader = new LanguageReader();
			foreach (LanguageEntry entry in reader.GetLanguages())
			{
				if (session.CheckApplicationPrivilege("_UseLanguage", entry.ID))
					yield return entry;
			}
		}

		/// <summary>
		/// The GUID is resolved to a language entry first so that its numeric ID can be used for
		/// the _EditLanguage check before any translation is read.
		/// </summary>
		public IEnumerable<CustomTranslation> GetAllKeysTranslationPairs(int iAppID, string strLangPath, Guid guid)
		{
			Session session = GetSession(iAppID);
			LanguageReader reader = new LanguageReader();
			LanguageEntry language = reader.GetLanguageByGuid(guid);
			session.AssertApplicationPrivilege("_EditLanguage", language.ID);

			LanguageManager langManager=new LanguageManager(strLangPath);
			return langManager.GetAllKeysTranslationPairs(language);
		}

		/// <summary>
		/// Writes the language to textWriter as XML: a Language element with lng, guid, basedon and
		/// enablecache attributes, holding MetaData and then Translation, Version (a fixed value),
		/// Modules, and one Module per module listed for the language. Each Module holds Client,
		/// Server and ClientServer sections of Phrase elements keyed by KeyPhrase. Returns the
		/// language name and reports through bLocal whether the language is local.
		/// </summary>
		public string ExportTranslatedLanguage(int appId, TextWriter textWriter, Guid guid, out bool bLocal)
		{
			Session session = GetSession(appId);
			LanguageReader reader = new LanguageReader();
			LanguageEntry language = reader.GetLanguageByGuid(guid);
			session.AssertApplicationPrivilege("_EditLanguage", language.ID);
			bLocal = language.Local;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(true);
			settings.Indent = true;
			// Each Element writes its start tag when created and its end tag when disposed, so the
			// nesting of the using blocks is the nesting of the XML. Disposing the writer flushes
			// it into textWriter.
			using (XmlWriter writer = XmlWriter.Create(textWriter, settings))
			{
				writer.WriteStartDocument();
				using (new Element(writer, "Language"))
				{
					writer.WriteAttributeString("lng", language.Name);
					writer.WriteAttributeString("guid", language.GUID.ToString());
					writer.WriteAttributeString("basedon", language.BasedOn.ToString());
					writer.WriteAttributeString("enablecache", "true");
					using (new Element(writer, "MetaData"))
					{
						writer.WriteElementString("Translator", language.Author);
						// The current UTC date in yyyy-MM-dd form, formatted with the session's
						// culture.
						writer.WriteElementString("DateTranslated", DateTime.UtcNow.ToString("yyyy-MM-dd",session.Locale.CultureInfo));
						writer.WriteElementString("Note", language.Note);
					}
					using (new Element(writer, "Translation"))
					{
						using (new Element(writer, "Version"))
						{
							writer.WriteAttributeString("value", "99.0.0.0");
							using (new Element(writer, "Modules"))
							{
								TranslationReader reader1= new TranslationReader();
								// The three sections below query the same language and module and
								// differ only in the CustomTranslationType passed to
								// GetTranslationsForModule.
								foreach (string module in reader1.GetModulesForLanguage(language.ID))
								{
									using (new Element(writer, "Module"))
									{
										writer.WriteAttributeString("name", module);
										using (new Element(writer, "Client"))
										{// Client
											TranslationReader customReader = new TranslationReader();
											foreach (TranslationEntry translation in
												customReader.GetTranslationsForModule(language.ID, module, CustomTranslationType.Client, true))
											{// CustomTranslation
												using (new Element(writer, "Phrase"))
												{
													writer.WriteAttributeString("key", translation.KeyPhrase); 
													// WriteValue writes the translation as the element's
													// text, escaped by the XmlWriter.
													writer.WriteValue(translation.Translation);
												}
											}
										}
										using (new Element(writer, "Server")) 
										{// Server
											TranslationReader customReader = new TranslationReader();
											foreach (TranslationEntry translation in 
												customReader.GetTranslationsForModule(language.ID, module, CustomTranslationType.Server, true))
											{
												using (new Element(writer, "Phrase"))
												{
													writer.WriteAttributeString("key", translation.KeyPhrase);
													writer.WriteValue(translation.Translation);
												}
											}
										}
										using (new Element(writer, "ClientServer")) 
										{// ClientServer
											TranslationReader customReader = new TranslationReader();
											foreach (TranslationEntry translation in
																 customReader.GetTranslationsForModule(language.ID, module, CustomTranslationType.ClientServer, true))
											{
												using (new Element(writer, "Phrase"))
												{
													writer.WriteAttributeString("key", translation.KeyPhrase);
													writer.WriteValue(translation.Translation);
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

			return language.Name;
		}

		/// <summary>
		/// No stored data changes; this only clears caches through ClearCache.
		/// </summary>
		public void UpdateLocalization(int appId)
		{
			Session session = GetSession(appId);
			ClearCache(session);
		}
		#endregion
		#region Set Methods
		/// <summary>
		/// Changing the site-wide language needs _SiteAdminUILogin in the caller's application. The
		/// key is resolved against the resources under strPath, and an unknown key throws before
		/// SetSiteResource is reached.
		/// </summary>
		public void SetSiteLanguage(int iApplicationID, string strLangKey, string strPath)
		{
			Session session = GetSession(iApplicationID);
			// Test priv for site
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new
								AuthorizationException(
				"You have insufficient rights to perform this operation. _SiteAdminUILogin required",
								AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS
																				 );
			LanguageManager langManager = new LanguageManager(strPath);
			Language newLang = langManager.GetResource(strLangKey);
			if (newLang == null)
			{
				throw new LocaleResourceNotFoundException("Language not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND);
			}
			langManager.SetSiteResource(newLang);
		}

		/// <summary>
		/// Same flow as SetSiteLanguage, but gated by _ChangeLocalization and stored only for the
		/// session's user.
		/// </summary>
		public void SetUserLanguage(int iApplicationID, string strLangKey, string strPath)
		{
			Session session = GetSession(iApplicationID);
			// Test priv for app
			if (!session.CheckApplicationPrivilege("_ChangeLocalization"))
				throw new
								AuthorizationException(
				"You have insufficient rights to perform this operation. Requires '_ChangeLocalization'",
				AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS
				);
			LanguageManager langManager = new LanguageManager(strPath);
			Language newLang = langManager.GetResource(strLangKey);
			if (newLang == null)
			{
				throw new LocaleResourceNotFoundException("Language not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_LANGUAGENOTFOUNDEXCEPTION_LANGUAGENOTFOUND);
			}
			langManager.SetUserResource(newLang, session.User);
		}

		/// <summary>
		/// Clears the language cache and then the measurement cache for the same resource path,
		/// behind the same _SiteAdminUILogin check as the site setters.
		/// </summary>
		public void ResetResourceCache(int iApplicationID, string strPath)
		{
			Session session = GetSession(iApplicationID);
			// Test priv for site
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new
								AuthorizationException(
				"You have insufficient rights to perform this operation. _SiteAdminUILogin required",
				AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS
					);

			// Language
			LanguageManager langManager = new LanguageManager(strPath);
			langManager.ClearResourceCache();

			// Measurement
			MeasurementManager measurementManager = new MeasurementManager(strPath);
			measurementManager.ClearResourceCache();
		}

		/// <summary>
		/// entry.BasedOn is matched only against GetServerLanguages. The method then assigns a
		/// fresh GUID, sets Local to true and sets ApplicationID to appId, overwriting whatever the
		/// caller put in those fields. The returned GUID is that new one. A failed check throws
		/// before ClearCache, so caches are cleared only after a commit.
		/// </summary>
		public Guid CreateNewLanguage(int appId, LanguageEntry entry)
		{
			Session session = GetSession(appId);

			session.AssertApplicationPrivileges("_CreateLanguage");

			using (AutoTransaction transaction = new AutoTransaction())
			{
				LanguageReader reader = new LanguageReader();
				if (!BasedOnLanguageExists(entry.BasedOn, reader.GetServerLanguages()))
				{
					throw new LocalizationException("Based on language, " + entry.BasedOn + ", doesn't exist");
				}

				LanguageWriter writer = new LanguageWriter();

				entry.GUID = Guid.NewGuid();
				entry.Local = true;
				entry.ApplicationID = appId;
				writer.Entry = entry;
				writer.Update();
				transaction.Commit();
			}
			ClearCache(session);


			return entry.GUID;
		}

		/// <summary>
		/// Only local languages may change. Only Name, BasedOn, Author and Note are copied from
		/// entry; the GUID just finds the stored row, and its other fields stay as stored. Any
		/// throw leaves the using block before Commit is called.
		/// </summary>
		public void ModifyLanguage(int appId, LanguageEntry entry)
		{
			Session session = GetSession(appId);

			using (AutoTransaction transaction = new AutoTransaction())
			{
				LanguageReader reader = new LanguageReader();
				LanguageEntry existings = reader.GetLanguageByGuid(entry.GUID);

				if (existings == null)
					throw new LocalizationException("Language " + entry.GUID + " doesn't exist");

				// The privilege is checked against the ID of the stored language found by GUID,
				// not against any ID carried in entry.
				session.AssertApplicationPrivilege("_EditLanguage", existings.ID);

				if (!existings.Local)
				{
					throw new LocalizationException("Modifying original languages is not permitted");
				}
				if (!BasedOnLanguageExists(entry.BasedOn, reader.GetServerLanguages()))
				{
					throw new LocalizationException("Based on language, " + entry.BasedOn + ", doesn't exist");
				}

				existings.Name = entry.Name;
				existings.BasedOn = entry.BasedOn;
				existings.Author = entry.Author;
				existings.Note = entry.Note;

				// Loading the row by ID ties the writer to the existing record before its Entry is
				// replaced; CreateNewLanguage skips this step because it inserts.
				LanguageWriter writer = new LanguageWriter();
				writer.LoadByID(existings.ID);
				writer.Entry = existings;
				writer.Update();

				transaction.Commit();
			}
		}

		/// <summary>
		/// Needs both _DeleteLanguage and _EditLanguage on this language. A non-local language is
		/// kept and only its translations are cleared; a local one is deleted through Remove
		/// followed by Update.
		/// </summary>
		public void DeleteLanguage(int appID, Guid guid)
		{
			Session session = GetSession(appID);

			LanguageWriter writer = new LanguageWriter();
			writer.LoadLanguage(guid);

			session.AssertApplicationPrivileges("_DeleteLanguage");
			session.AssertApplicationPrivilege("_EditLanguage", writer.ID);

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
		/// Updates or inserts a translation.
		/// </summary>
		/// <param name="appId"></param>
		/// <param name="guid">The language id to update</param>
		/// <param name="strKey">Phrase or KeyPhrase of Translation</param>
		/// <param name="strTranslation">Translation of Translation</param>
		/// <param name="bClient">If translation should be available on Client</param>
		/// <param name="bServer">If translation should be available on Server</param>
		public void UpdateKeyTranslationPair(int appId, Guid guid, string strKey, string strTranslation, string strModule, bool bClient, bool bServer)
		{
			Session session = GetSession(appId);

			LanguageReader reader = new LanguageReader();
			LanguageEntry language = reader.GetLanguageByGuid(guid);

			session.AssertApplicationPrivilege("_EditLanguage", language.ID);

			TranslationWriter custom = new TranslationWriter();
			// LoadTranslation looks up a row by language, key, module and the two flags. For a new
			// row, the identity fields and Type are filled in: both flags give ClientServer, only
			// bClient gives Client, and anything else gives Server, including both flags false.
			custom.LoadTranslation(language.ID, strKey, strModule, bClient, bServer);
			if (custom.IsNew)
			{
				custom.KeyPhrase = strKey;
				custom.LanguageID = language.ID;
				custom.Module = strModule;
				if (bClient && bServer)
				{
					custom.Type = CustomTranslationType.ClientServer;
				}
				else if (bClient)
				{
					custom.Type = CustomTranslationType.Client;
				}
				else
				{
					custom.Type = CustomTranslationType.Server;
				}
			}
			// An empty translation means delete. For a row that does not exist yet nothing is
			// written; an existing row is removed; otherwise the text is set. For example, a
			// stored key sent with "" gets Remove and then Update, while a new key sent with ""
			// writes nothing.
			if (strTranslation.Equals("") && custom.IsNew)
			{
				//do nothing
			}
			else
			{
				if (strTranslation.Equals(""))
				{
					custom.Remove();
				}
				else
				{
					custom.Translation = strTranslation;
				}
				custom.Update();
			}
		}

		public void CreateNewKey(int appId, string strLangGuid, string strKeyPhrase, string strTranslation, string strModule, bool bClient, bool bServer)
		{
			Session session = GetSession(appId);

			// Unlike UpdateKeyTranslationPair, empty or null key, translation and module are
			// refused up front. strLangGuid is parsed with new Guid, so a malformed string throws
			// before any lookup.
			if (strKeyPhrase == null || strKeyPhrase == "" || strTranslation == null || strTranslation == "" || strModule == null || strModule == "") 
			{
				throw new ArgumentException("Arguments cannot be null or empty");
			}

			using (AutoTransaction transaction = new AutoTransaction())
			{
				LanguageReader reader = new LanguageReader();
				LanguageEntry language = reader.GetLanguageByGuid(new Guid(strLangGuid));

				if (language == null)
				{
					throw new LocalizationException("Invalid Language");
				}
				session.AssertApplicationPrivilege("_EditLanguage", language.ID);

				TranslationWriter writer = new TranslationWriter();
				writer.LoadTranslation(language.ID, strKeyPhrase, strModule, bClient, bServer);
				// writer.ID of 0 means no row matched. Any match throws LocalizationException with
				// KEY_BUNDLE_EXISTS instead of overwriting, so this method only inserts.
				if (writer.ID == 0)
				{
					if (bClient && bServer)
					{
						writer.Type = CustomTranslationType.ClientServer;
					}
					else if (bClient)
					{
						writer.Type = CustomTranslationType.Client;
					}
					else
					{
						writer.Type = CustomTranslationType.Server;
					}
					writer.KeyPhrase = strKeyPhrase;
					writer.LanguageID = language.ID;
					writer.Module = strModule;
					writer.Translation = strTranslation;
					writer.Update();
				}
				else
				{// bundle already exists
					throw new LocalizationException("KEY_BUNDLE_EXISTS");
				}
				transaction.Commit();
			}
		}


		/// <summary>
		/// Returns the list of module categories used for key creation.
		/// The first entries are fixed categories, the last one holds the
		/// report definitions of the application.
		/// </summary>
		/// <param name="appId">The Application for which the modules is relevant</param>
		public List<ModuleCategory> GetModulesForKeyCreation(int appId)
		{
			// appId is used both to validate the session and to select the report definitions. The
			// list keeps the order in which categories are added, with report definitions last.
			Session session = GetSession(appId);
			List<ModuleCategory> listModules = new List<ModuleCategory>();

			ModuleCategory vehicleTracker = new ModuleCategory("Vehicle Tracker", CustomTranslationType.Client);
			vehicleTracker.AddModule("VehicleTracker");
			vehicleTracker.AddModule("Mobile");
			listModules.Add(vehicleTracker);

			ModuleCategory variables = new ModuleCategory("Variables", CustomTranslationType.Client);
			variables.AddModule("GenericComponents");
			listModules.Add(variables);

			ModuleCategory names = new ModuleCategory("Names", CustomTranslationType.Client);
			names.AddModule("Reporting");
			listModules.Add(names);

			ModuleCategory definitions = new ModuleCategory("Report definitions", CustomTranslationType.Server);
			ReportModuleReader definitionReader = new ReportModuleReader();
			foreach (string definition in definitionReader.GetReportDefinitionByApplication(appId))
			{
				definitions.AddModule(definition);
			}
			listModules.Add(definitions);

			return listModules;
		}
		#endregion
		#region Measurement Table
		/// <summary>  Return all Measurement tables  </summary>
		public SerializationWrapper GetMeasurementTables(int iApplicationID, string strPath)
		{
			// Get the session just to validate application ID
			GetSession(iApplicationID);
			// Each wrapper-returning method here wraps its value under the name "result".
			return
							new SerializationWrapper(
				new MeasurementManager(strPath).GetResources(),
				"result");
		}

		/// <summary>  Return the user current Measurement table  </summary>
		public SerializationWrapper GetUserMeasurementTable(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);
			// Returns the table already on the session locale, whereas GetMeasurementTables reads
			// every table from the resource path.
			SerializationWrapper result = new SerializationWrapper(session.Locale.Measurement, "result");

			return result;
		}

		/// <summary> Set the measurement table for the user </summary>
		public void SetUserMeasurementTable(int iApplicationID, string strMeasurementName, string strPath)
		{
			Session session = GetSession(iApplicationID);

			// Test priv for app
			if (!session.CheckApplicationPrivilege("_ChangeLocalization"))
				throw new
								AuthorizationException(
				"You have insufficient rights to perform this operation. Requires '_ChangeLocalization'",
				AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS
								 );

			// Same lookup-then-store pattern as SetUserLanguage: an unknown name throws
			// LocaleResourceNotFoundException before anything is stored.
			MeasurementManager measurementManager = new MeasurementManager(strPath);
			MeasurementTable newMeasurementTable = measurementManager.GetResource(strMeasurementName);
			if (newMeasurementTable == null)
			{
				throw new LocaleResourceNotFoundException("Measurement table not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
			}
			measurementManager.SetUserResource(newMeasurementTable, session.User);
		}

		/// <summary>  Return the site Measurement table  </summary>
		public SerializationWrapper GetSiteMeasurementTable(string strPath)
		{
			// No session is needed; a locale is created from the resource path and only its
			// measurement table is returned.
			Locale siteResource = LocaleFactory.CreateLocale(strPath);
			SerializationWrapper result = new SerializationWrapper(siteResource.Measurement, "result");
			return result;
		}

		/// <summary> Set the measurement table for the site </summary>
		public void SetSiteMeasurementTable(int iApplicationID, string strMeasurementName, string strPath)
		{
			Session session = GetSession(iApplicationID);
			// Test priv for site (note: do not check listed privileges but hidden)
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new
								AuthorizationException(
				"You have insufficient rights to perform this operation. _SiteAdminUILogin required",
								AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS
								 );


			MeasurementManager measurementManager = new MeasurementManager(strPath);
			MeasurementTable newMeasurementTable = measurementManager.GetResource(strMeasurementName);
			if (newMeasurementTable == null)
			{
				throw new LocaleResourceNotFoundException("Measurement table not found", LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
			}
			measurementManager.SetSiteResource(newMeasurementTable);
		}
		#endregion
		#region TimeZone
		/// <summary>  Return a TimeZone by name</summary>
		public SerializationWrapper GetTimeZone(string strName)
		{
			// No session check, and an unknown name is not rejected here: whatever GetResource
			// returns, null included, is wrapped.
			TimeZoneManager timeZoneManager = new TimeZoneManager();
			return new SerializationWrapper(timeZoneManager.GetResource(strName),
											"result");
		}

		/// <summary>  Return all TimeZones in a multidimensional array </summary>
		public SerializationWrapper GetTimeZoneDescriptions()
		{
			TimeZoneManager timeZoneManager = new TimeZoneManager();
			return new SerializationWrapper(timeZoneManager.GetZoneTab(), "result");
		}

		/// <summary>  Return the user current TimeZone  </summary>
		public SerializationWrapper GetUserTimeZone(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);
			Locale userResource = session.Locale;
			SerializationWrapper result = new SerializationWrapper(userResource.TimeZone, "result");

			return result;
		}

		/// <summary>  Return the application TimeZone  </summary>
		public SerializationWrapper GetApplicationTimeZone(int iApplicationID)
		{
			TimeZoneManager timeZoneManager = new TimeZoneManager();
			// The application comes from the session, so only the caller's own application's zone
			// is read. GetApplicationTimeZoneByApplicationID reads any application but requires
			// _SiteAdminUILogin.
			TimeZone applicationResource = timeZoneManager.GetApplicationResource(GetSession(iApplicationID).Application);
			SerializationWrapper result = new SerializationWrapper(applicationResource, "result");
			return result;
		}

		public SerializationWrapper GetApplicationTimeZoneByApplicationID(int iSessionApplicationID, int iApplicationID)
		{
			Session session = GetSession(iSessionApplicationID);
			// Asserted rather than tested, so the caller's own session must hold the site
			// privilege before another application's zone is read.
			session.AssertApplicationPrivileges("_SiteAdminUILogin");

			TimeZoneManager timeZoneManager = new TimeZoneManager();
			TimeZone applicationResource = timeZoneManager.GetApplicationResource(iApplicationID);
			SerializationWrapper result = new SerializationWrapper(applicationResource, "result");
			return result;
		}

		/// <summary>  Return the site TimeZone  </summary>
		public SerializationWrapper GetSiteTimeZone()
		{
			TimeZoneManager timeZoneManager = new TimeZoneManager();
			TimeZone siteResource = timeZoneManager.GetSiteResource();
			SerializationWrapper result = new SerializationWrapper(siteResource, "result");
			return result;
		}

		/// <summary> Set the TimeZone for the application </summary>
		public void SetApplicationTimeZone(int iApplicationID, string strFullName)
		{
			// Without _SetApplicationTimeZone the call returns without error and changes nothing,
			// unlike SetSiteTimeZone, which throws. With it, the zone is stored for
			// session.ApplicationID, not for the argument.
			Session session = GetSession(iApplicationID);
			// Test priv
			if (session.CheckApplicationPrivilege(
				"_SetApplicationTimeZone"
					)
					)
			{
				TimeZoneManager timeZoneManager = new TimeZoneManager();
				TimeZone newTimeZone = timeZoneManager.GetResource(strFullName);
				if (newTimeZone == null)
				{
					throw new LocaleResourceNotFoundException("TimeZone not found: " + strFullName, LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
				}
				timeZoneManager.SetApplicationResource(newTimeZone, session.ApplicationID);
			}
		}

		/// <summary> Set the TimeZone for the site </summary>
		public void SetSiteTimeZone(int iApplicationID, string strFullName)
		{
			Session session = GetSession(iApplicationID);
			// Test priv
			if (!session.CheckApplicationPrivilege(
				"_SetSiteTimeZone"
					)
					)
			{
				throw new AuthorizationException(String.Format("User: {0} have insufficient rights to change TimeZone", session.User));
			}

			TimeZoneManager timeZoneManager = new TimeZoneManager();
			TimeZone newTimeZone = timeZoneManager.GetResource(strFullName);
			if (newTimeZone == null)
			{
				throw new LocaleResourceNotFoundException("TimeZone not found: " + strFullName, LocaleResourceNotFoundException.PredefinedLangKeys.EX_MEASUREMENTTABLENOTFOUND);
			}
			timeZoneManager.SetSiteResource(newTimeZone);
		}
		#endregion
		#region Geocoder
		public void SetApplicationGeocoderLanguageKey(int iApplicationID, string strGeocodingLanguageKey)
		{
			// As with the other geocoder setters, a missing privilege makes the call return with
			// nothing stored. The key is stored for the iApplicationID argument.
			Session session = GetSession(iApplicationID);

			// Test priv for app
			if (session.CheckApplicationPrivilege("_EditApplicationSetting"))
			{
				GeocoderFactory geoResorc = new GeocoderFactory();
				geoResorc.SetApplicationGeocoderLanguageKey(iApplicationID, strGeocodingLanguageKey);
			}
		}

		public string GetApplicationGeocoderLanguageKey(int iApplicationID)
		{
			// The session is resolved only to validate the caller; no privilege is tested before
			// the key is read for iApplicationID.
			Session session = GetSession(iApplicationID);

			GeocoderFactory geoResorc = new GeocoderFactory();
			return geoResorc.GetApplicationGeocoderLanguageKey(iApplicationID);

		}

		public void SetSiteGeocoderLanguageKey(int iApplicationID, string strGeocodingLanguageKey)
		{
			Session session = GetSession(iApplicationID);

			// Test priv for site
			if (session.CheckApplicationPrivilege("_EditSiteSetting"))
			{
				GeocoderFactory geoResorc = new GeocoderFactory();
				// The site-wide key is gated by _EditSiteSetting checked in the caller's
				// application; without it nothing is stored.
				geoResorc.SetSiteGeocoderLanguageKey(strGeocodingLanguageKey); 
			}
		}

		public string GetSiteGeocoderLanguageKey(int iApplicationID)
		{
			Session session = GetSession(iApplicationID); //just check for valid session
			GeocoderFactory geoResorc = new GeocoderFactory();
			return geoResorc.GetSiteGeocoderLanguageKey();

		}



		public void SetApplicationGeocoderAddressFormatTemplate(int iApplicationID, string strAddressFormatTemplate)
		{
			Session session = GetSession(iApplicationID);

			// Test priv for app
			if (session.CheckApplicationPrivilege("_EditApplicationSetting"))
			{
				GeocoderFactory geoResorc = new GeocoderFactory();
				// Stored for the iApplicationID argument, and gated by _EditApplicationSetting
				// like the language key setter.
				geoResorc.SetApplicationGeocoderAddressFormatTemplate(iApplicationID, strAddressFormatTemplate);
			}
		}

		public string GetApplicationGeocoderAddressFormatTemplate(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);

			GeocoderFactory geoResorc = new GeocoderFactory();
			return geoResorc.GetApplicationGeocoderAddressFormatTemplate(iApplicationID);

		}

		public void SetSiteGeocoderAddressFormatTemplate(int iApplicationID, string strAddressFormatTemplate)
		{
			Session session = GetSession(iApplicationID);

			// Test priv for site
			if (session.CheckApplicationPrivilege("_EditSiteSetting"))
			{
				GeocoderFactory geoResorc = new GeocoderFactory();
				geoResorc.SetSiteGeocoderAddressFormatTemplate(strAddressFormatTemplate);
			}
		}

		public string GetSiteGeocoderAddressFormatTemplate(int iApplicationID)
		{
			Session session = GetSession(iApplicationID); //just check for valid session
			GeocoderFactory geoResorc = new GeocoderFactory();
			return geoResorc.GetSiteGeocoderAddressFormatTemplate();

		}


		#endregion

		/// <summary>
		/// Linear search by GUID over whatever sequence is passed in. An empty sequence gives
		/// false, so every BasedOn value is refused when no languages are listed.
		/// </summary>
		private bool BasedOnLanguageExists(Guid basedOn, IEnumerable<LanguageEntry> mLang)
		{
			foreach (LanguageEntry entry in mLang)
			{
				if (basedOn == entry.GUID)
				{
					return true;
				}
			}
			return false;
		}
		#region internal Functions
		#region Element
		/// <summary>
		/// Helper class for XML traversing.
		/// All the code between instanitation and disposing (exiting using) 
		/// is deemed to be in a child within the element with the name strName;
		/// </summary>
		class Element : IDisposable
		{
			private XmlWriter m_writer;
			/// <summary>
			/// Writes the start tag at once. Dispose calls WriteEndElement, which closes whichever
			/// element is innermost, so Element objects must be disposed in reverse order of
			/// creation, as nested using blocks ensure.
			/// </summary>
			public Element(XmlWriter writer, string strName)
			{
				m_writer = writer;
				m_writer.WriteStartElement(strName);
			}
			public void Dispose() { m_writer.WriteEndElement(); }
		}
		#endregion
		/// <summary>
		/// Clears resource cahce for provided session
		/// </summary>
		/// <param name="session">Session to clear resource cache for</param>
		void ClearCache(Session session)
		{
			// Clears AuthenticationManager data for the session's user ID, then calls
			// LocaleFactory.ClearResourceCaches, which takes no user argument, so its effect is
			// not limited to this session.
			AuthenticationManager.Clear(session.UserID);

			LocaleFactory.ClearResourceCaches();
		}
		#endregion
	}	
}
