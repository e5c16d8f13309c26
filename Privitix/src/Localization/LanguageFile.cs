/*
 * XML shape of a language file and its loader. XmlSerializer maps the root Language element, with
 * lng, guid and enablecache attributes, optional metadata and a Translation list of Version
 * blocks; each block holds modules whose Client, Server and ClientServer lists carry keyed phrase
 * text. LoadResource deserializes a file from disk and wraps it in a Language, which flattens the
 * version blocks.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Privitix.Threading;

namespace Privitix.Localization
{
	[XmlRoot(ElementName = "Language")]
	public class LanguageFile : ILocaleResourceFile<Language>
	{
		private static Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		[XmlAttribute("lng")]
		public String Language;

		[XmlAttribute("guid")]
		public Guid GUID;

		[XmlElement]
		public MetaData MetaData;

		private List<LanguageVersionElement> m_version = new List<LanguageVersionElement>();
		private string m_strFilePath = null;

		[XmlAttribute("enablecache")]
		public bool EnableCache = true;

        public LanguageFile()
		{
		}

		string FilePath
		{
			set { m_strFilePath = value; }
		}

		/// <summary>
		/// Get-only list: XmlSerializer fills it by adding to the existing instance, which is why
		/// the field starts non-null.
		/// </summary>
		[XmlArray(ElementName = "Translation"),
		XmlArrayItem(ElementName = "Version", Type = typeof(LanguageVersionElement))]
		public List<LanguageVersionElement> Version
		{
			get { return m_version; }
		}

		/// <summary>
		/// Ignores this instance's fields and reads the path into a fresh LanguageFile. Any read or
		/// parse error is logged and rethrown, so a Language is returned only for a file that
		/// deserialized.
		/// </summary>
		public Language LoadResource(String strFilePath)
		{
			LanguageFile file = new LanguageFile();
			try
			{
				using (FileStream readStream = System.IO.File.OpenRead(strFilePath))
				{
					m_logger.Info("Loading language file {0}", strFilePath);
					XmlSerializer serializer = new XmlSerializer(typeof(LanguageFile));
					file = (LanguageFile)serializer.Deserialize(readStream);
					file.FilePath = strFilePath;
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("Error importing language file", ex);
                throw ex;
			}

			return new Language(file);
		}
	}

	public struct MetaData
	{
		[XmlElement("Translator")]
		public string Translator;

		[XmlElement("DateTranslated")]
		public DateTime Translated;

		public MetaData(string strTranslator, DateTime dtTranslated)
		{
			Translator = strTranslator;
			Translated = dtTranslated;
		}
	}

	/// <summary>
	/// VersionString is parsed with System.Version when a Language flattens its files; the
	/// constructor gives a non-null module list when building blocks in code.
	/// </summary>
	public struct LanguageVersionElement
	{
		[XmlAttribute("value")]
		public String VersionString;

		[XmlArray, XmlArrayItem(ElementName = "Module", Type = typeof(LanguageModuleElement))]
		public List<LanguageModuleElement> Modules;

		public LanguageVersionElement(String strVersionString)
		{
			this.VersionString = strVersionString;
			Modules = new List<LanguageModuleElement>();
		}
	}

	public struct LanguageModuleElement
	{
		[XmlAttribute("name")]
		public String Name;

		[XmlArray, XmlArrayItem(ElementName = "Phrase", Type = typeof(LanguagePhraseElement))]
		public List<LanguagePhraseElement> Client;

		[XmlArray, XmlArrayItem(ElementName = "Phrase", Type = typeof(LanguagePhraseElement))]
		public List<LanguagePhraseElement> Server;

		[XmlArray, XmlArrayItem(ElementName = "Phrase", Type = typeof(LanguagePhraseElement))]
		public List<LanguagePhraseElement> ClientServer;

		public LanguageModuleElement(String strModuleName)
		{
			this.Name = strModuleName;
			this.Client = new List<LanguagePhraseElement>();
			this.Server = new List<LanguagePhraseElement>();
			ClientServer = new List<LanguagePhraseElement>();
		}
	}

	/// <summary>
	/// The key attribute names the phrase and the element text is its translation.
	/// </summary>
	public struct LanguagePhraseElement
	{
		[XmlAttribute("key")]
		public String Key;

		[XmlText]
		public String Value;

		public LanguagePhraseElement(String strKey, String strValue)
		{
			Key = strKey;
			Value = strValue;
		}
	}
}
