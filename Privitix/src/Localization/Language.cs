/*
 * Builds an in-memory language from one or more parsed language files and resolves template
 * phrases against it. Construction or Merge stores the files, then FlattenLanguage rebuilds the
 * module table from scratch by replaying every file's version blocks in ascending version order,
 * so later versions overwrite earlier phrases. Each module keeps separate server and client phrase
 * tables, and lookups of an unknown module or key fall back to an empty module or to the key
 * itself instead of failing. Resolve fills template variables from the given resolvers, then
 * translates them through a module's server phrases.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Threading;

namespace Privitix.Localization
{
	using Privitix.Serialization;
	using Privitix.Text;
	using Jayrock.Json;
	using Jayrock.Json.Conversion;

	[Serialize]
	public class Language : IJsonExportable, ILocaleResource
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private String m_strDisplayName;

		public static Guid EnglishGUID = new Guid("d2852ba3-1f41-d69c-7903-110876ff3b72");

		private Guid m_guid;

		/// <summary>
		/// This resolves an arbitrary string for language words.
		/// </summary>
		public string Resolve(String strPhrase, IEnumerable<ITemplateResolver> resolvables, String strModuleName)
		{
			// Starts as the raw phrase, or empty for null, so that if parsing throws the caller
			// gets the untranslated text back instead of an exception.
			String strRetResolved = strPhrase == null ? String.Empty : strPhrase;

			try
			{
				TemplateParser parser = new TemplateParser();

				// Runs once for each variable the parser meets. The default wraps the name in
				// brackets, so an unresolved "user" shows as "[user]". Each resolver with a
				// non-empty value replaces the previous result, so the last one wins.
				parser.ResolveVariable += delegate(TemplateParser p, String strVariable)
				{
					TemplateVariable resolvedVariable = new TemplateVariable(strVariable, "[" + strVariable + "]", typeof(string));

					foreach (ITemplateResolver resolvable in resolvables)
					{
						TemplateVariable resolvedVariableInner = resolvable.Resolve(p, strVariable);

						if (!String.IsNullOrEmpty(resolvedVariableInner.Value))
						{
							// The resolver's value is used as a key into the module's server
							// phrases; a missing key comes back unchanged, so an equal result
							// means no translation and GenericComponents is tried next. Example:
							// value "Save", module "Admin" lacking it, GenericComponents mapping
							// it to "Store", gives "Store".
							if (!String.IsNullOrEmpty(strModuleName))
							{
								resolvedVariable = new TemplateVariable(strVariable, this[strModuleName].Server[resolvedVariableInner.Value], typeof(string));
								if (resolvedVariable.Value == resolvedVariableInner.Value)
								{
									resolvedVariable = new TemplateVariable(strVariable, this["GenericComponents"].Server[resolvedVariableInner.Value], typeof(string));
								}
							}
							else
							{
								resolvedVariable = resolvedVariableInner;
							}
						}
					}
					if (String.IsNullOrEmpty(strRetResolved))
					{

						m_nlog.Info("Variable {0} could not be resolved", strVariable);
					}
					
					return resolvedVariable;
				};

				strRetResolved = parser.Parse(strPhrase);
			}
			catch (Exception e)
			{
				m_nlog.ErrorException(String.Format("Language phrase: {0} parsing error", strPhrase), e);
			}

			return strRetResolved;
		}

		/// <summary>
		/// Key-to-text table for one side of a module. Reads never fail: a null key gives an empty
		/// string and a missing key gives the key itself, which is how Resolve detects a miss.
		/// </summary>
		[Serialize]
		public class Phrases
		{
			private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
			private Dictionary<String, String> m_dirPhrases = new Dictionary<string, string>();

			public String this[String key]
			{
				get
				{
                    String val = key == null ? String.Empty : key;
					if (key != null && !m_dirPhrases.TryGetValue(key, out val))
					{
						val = key;
					}

					return val;
				}
				set
				{
					// Adds or overwrites, so a later assignment of the same key replaces the
					// earlier text; FlattenLanguage relies on this for version overrides.
					m_dirPhrases[key] = value;
				}
			}

			public Dictionary<String, String> PhraseDictionary
			{
				get
				{
					return m_dirPhrases;
				}
			}
		}

		[Serialize]
		public class Module
		{
			String m_strName;

			/// <summary>
			/// Puts a backslash before every single and double quote, so it's becomes it\'s; a null
			/// string throws.
			/// </summary>
			public String Escape(String str)
			{
				return str.Replace("'", "\\'").Replace("\"", "\\\"");
			}

			public Module()
				: this(String.Empty)
			{
			}

			Phrases m_server = new Phrases();

			Phrases m_client = new Phrases();

			public Module(String name)
			{
				m_strName = name;
			}

			[Serialize]
			public String Name
			{
				get
				{
					return m_strName;
				}
			}

			[Serialize]
			public Phrases Server
			{
				get
				{
					return m_server;
				}
			}

			[Serialize]
			public Phrases Client
			{
				get
				{
					return m_client;
				}
			}
		}

		/// <summary>
		/// Replaced wholesale by FlattenLanguage, so a dictionary obtained from Modules before a
		/// Merge no longer reflects the language afterwards.
		/// </summary>
		private Dictionary<String, Module> m_dictModules = new Dictionary<String, Module>();
		private Dictionary<String, Dictionary<String, Version>> m_dictPhraseVersion = new Dictionary<String, Dictionary<String, Version>>();

		private bool m_bEnableCache = true;
		/// <summary>
		/// The first entry's GUID is the one every later merge must match.
		/// </summary>
		private List<LanguageFile> m_lstLanguageFiles = new List<LanguageFile>();

		public Language(LanguageFile languageFile)
		{
			m_strDisplayName = languageFile.Language;
			m_guid = languageFile.GUID;

			m_lstLanguageFiles = new List<LanguageFile>();

			m_lstLanguageFiles.Add(languageFile);

			FlattenLanguage();
		}

		/// <summary>
		/// Placeholder with no files: cache off, empty GUID, and Merge throws because the file list
		/// is empty.
		/// </summary>
		public Language()
		{
			m_strDisplayName = "Unknown";
			m_guid = Guid.Empty;
			m_bEnableCache = false;
		}

		/// <summary>
		/// Keeps the passed dictionary itself as the module table; with no files, Merge throws on
		/// this language.
		/// </summary>
		public Language(Dictionary<String, Module> Modules, String strName, Guid guid)
		{
			m_strDisplayName = strName;
			m_guid = guid;
			m_dictModules = Modules;
		}

		[Serialize]
		public String Name
		{
			get
			{
				return m_guid.ToString();
			}
		}


		public Guid GUID
		{
			get { return m_guid; }
			set { m_guid = value; }
		}

		[Serialize]
		public String DisplayName
		{
			get { return m_strDisplayName; }
		}

		[Serialize]
		public bool EnableCache
		{
			get
			{
				return m_bEnableCache;
			}
			internal set
			{
				m_bEnableCache = value;
			}
		}

		public String Escape(String str)
		{
			return str.Replace("'", "\\'").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Never returns null: an unknown name yields a fresh, unstored empty module whose lookups
		/// echo their keys. A null name throws from the dictionary.
		/// </summary>
		public Module this[String key]
		{
			get
			{
				Module module;

				if (!m_dictModules.TryGetValue(key, out module))
				{
					module = new Module();
				}

				return module;
			}
		}

		public List<LanguageFile> LanguageFiles
		{
			get { return m_lstLanguageFiles; }
		}

		public void Merge(LanguageFile languageFile)
		{
			var lstLanguageFiles = new List<LanguageFile>();

			lstLanguageFiles.Add(languageFile);

			Merge(lstLanguageFiles);
		}

		/// <summary>
		/// All incoming GUIDs are checked before any file is added, so a mismatch throws and leaves
		/// the language unchanged.
		/// </summary>
		public void Merge(IEnumerable<LanguageFile> languageFiles)
		{
			if (languageFiles == null)
			{
				throw new ArgumentException("Language files can not be null");
			}

			if (m_lstLanguageFiles.Count == 0)
			{
				throw new ArgumentException("This language was not contructed from a LanguageFile and therefore has no version info. It can therefore not be merged with a LanguageFile. Please construct the Language using a language file when merging multiple language files.");
			}

			foreach (LanguageFile languageFile in languageFiles)
			{
				if (languageFile.GUID != m_lstLanguageFiles[0].GUID)
				{
					throw new ArgumentException("Can not merge language of differing GUIDs");
				}
			}

			m_lstLanguageFiles.AddRange(languageFiles);

			FlattenLanguage();
		}

		private void FlattenLanguage()
		{
			m_dictPhraseVersion = new Dictionary<string, Dictionary<string, Version>>();
			m_dictModules = new Dictionary<string, Module>();

			List<LanguageVersionElement> versionElements = new List<LanguageVersionElement>();

			foreach (LanguageFile languageFile in m_lstLanguageFiles)
			{
				versionElements.AddRange(languageFile.Version);
			}

			// Orders blocks by System.Version, so "1.10" follows "1.9"; a string without at least
			// major.minor makes the Version constructor throw. List.Sort is unstable, so equal
			// versions from different files may apply in either order.
			versionElements.Sort(delegate(LanguageVersionElement leftVersion, LanguageVersionElement rightVersion)
				{
					return new Version(leftVersion.VersionString).CompareTo(new Version(rightVersion.VersionString));
				});

			foreach (LanguageVersionElement versionElement in versionElements)
			{
				foreach (LanguageModuleElement moduleElement in versionElement.Modules)
				{
					if (!m_dictModules.ContainsKey(moduleElement.Name))
					{
						//add new module if not exist
						m_dictModules[moduleElement.Name] = new Module(moduleElement.Name);
					}

					foreach (LanguagePhraseElement clientPhraseElement in moduleElement.Client)
					{
						// overwrite client phrase
						m_dictModules[moduleElement.Name].Client[clientPhraseElement.Key] = clientPhraseElement.Value;
					}

					foreach (LanguagePhraseElement serverPhraseElement in moduleElement.Server)
					{
						// overwrite server phrase;
						m_dictModules[moduleElement.Name].Server[serverPhraseElement.Key] = serverPhraseElement.Value;
					}

					// Shared phrases are applied last within a block, so they override a same-key
					// client or server phrase from that block.
					foreach (LanguagePhraseElement sharedPhraseElement in moduleElement.ClientServer)
					{
						// overwrite client and server with shared phrase.
						m_dictModules[moduleElement.Name].Client[sharedPhraseElement.Key] = sharedPhraseElement.Value;
						m_dictModules[moduleElement.Name].Server[sharedPhraseElement.Key] = sharedPhraseElement.Value;
					}
				}
			}
		}

		public void Export(ExportContext context, JsonWriter writer)
		{
			Json.Serialize(this, writer);
		}

		public override string ToString()
		{
			return Name;
		}

		public Dictionary<String, Module> Modules
		{
			get
			{
				return m_dictModules;
			}
		}
	}
}
