/*
 * One stored translation, holding ids, key phrase, text, module and type, that imports from and
 * exports to JSON through Json; the translation id is serialized as "id".
 */
using System;

namespace Privitix.Localization
{
	using Privitix.Serialization;
	using Jayrock.Json;
	using Jayrock.Json.Conversion;

	[Serialize]
	public class TranslationEntry : IJsonImportable, IJsonExportable
	{
		public TranslationEntry()
		{
		}

		public TranslationEntry(int iTranslationID, int iLanguageID, String strKey, String strTranslation, String strModule, CustomTranslationType type)
		{
			TranslationID = iTranslationID;
			LanguageID = iLanguageID;
			// Trailing whitespace is cut, so "Save " and "Save" become the same key; a null key
			// throws here.
			KeyPhrase = strKey.TrimEnd();
			Translation = strTranslation;
			Module = strModule;
			Type = type;
		}

		[Serialize(Name = "id")]
		public int TranslationID { get; private set; }

		[Serialize]
		public int LanguageID { get; private set; }

		[Serialize]
		public String KeyPhrase { get; private set; }

		[Serialize]
		public String Translation { get; private set; }

		[Serialize]
		public String Module { get; private set; }

		[Serialize]
		public CustomTranslationType Type { get; private set; }

		public void Export(ExportContext context, JsonWriter writer)
		{
			Json.Serialize(this, writer);
		}

		public void Import(ImportContext context, JsonReader reader)
		{
			Json.Deserialize(this, reader);
		}
	}
}
