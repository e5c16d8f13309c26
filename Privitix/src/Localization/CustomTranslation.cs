using System;
using Jayrock.Json;

using Jayrock.Json.Conversion;

using Privitix.Serialization;


namespace Privitix.Localization
{
    /// <summary>
    /// A custom translation is the translation a user may produce from an actual translation
    /// for an application. The translation will be used for the customer if the key matches
    /// a translation template key and falls back on the actual translation if it can't be found.
    /// </summary>
    [Serialize]
    public class CustomTranslation : IJsonImportable, IJsonExportable
    {
        /// <summary>
        /// Creates an instance of a CustomTranslation object.
        /// </summary>
        /// <param name="strKey">Key for the translation.</param>
        /// <param name="strBasedOnTranslation">Actual translation the custom translation is based on.</param>
        /// <param name="strUserTranslation">User translation.</param>
		/// <param name="type">The type of client this translation is to be used with.</param>
        /// <param name="strModule">Module (software component) the key is used in.</param>
        public CustomTranslation(string strKey, string strBasedOnTranslation, string strUserTranslation, String strModule, CustomTranslationType type)
        {
            // Passing an empty char array makes TrimEnd strip trailing white space, so "Title "
            // and "Title" give the same key. A null key throws here.
            this.Key = strKey.TrimEnd(new char[0]);
            // The user translation is left null; this overload is for records that already carry
            // one through a later assignment or import.
            this.BasedOnTranslation = strBasedOnTranslation;
            // Stored as given, even null or empty. This constructor leaves IsTranslated false, so
            // the user wording is not marked for use.
            this.UserTranslation = strUserTranslation;
            this.Module = strModule;
			this.Client = type;
        }
        
		/// <summary>
        /// Creates an instance of a CustomTranslation object.
        /// </summary>
        /// <param name="strKey">Key for the translation.</param>
        /// <param name="strBasedOnTranslation">Actual translation the custom translation is based on.</param>
        /// <param name="strUserTranslation">User translation.</param>
        /// <param name="type">The type of client this translation is to be used with.</param>
        /// <param name="strModule">Module (software component) the key is used in.</param>
        /// <param name="bTranslated">Indicates that a template may have this flag set without a user translation.</param>
        public CustomTranslation(string strKey, string strBasedOnTranslation, string strUserTranslation, String strModule, CustomTranslationType type, bool bTranslated)
		{
            // Trailing white space is trimmed the same way as in the other constructors, so keys
            // from every overload compare alike.
            this.Key = strKey.TrimEnd(new char[0]);
            this.BasedOnTranslation = strBasedOnTranslation;
            this.UserTranslation = strUserTranslation;
            this.Module = strModule;
			this.Client = type;
            // The only overloads that set IsTranslated are this one and the four-argument template
            // one with bTranslated. The rest leave it false.
            this.IsTranslated = bTranslated;
		}

        /// <summary>
        /// Creates an instance of a CustomTranslation object.
        /// </summary>
        /// <remarks>This is the constructor to use when creating a Custom Translation template as it doesn't have a UserTranslation.</remarks>
        /// <param name="strKey">Key for the translation.</param>
        /// <param name="strBasedOnTranslation">Actual translation the custom translation is based on.</param>
		/// <param name="type">The type of client this translation is to be used with.</param>
        /// <param name="strModule">Module (software component) the key is used in.</param>
		public CustomTranslation(string strKey, string strBasedOnTranslation, String strModule, CustomTranslationType type)
        {
            // This template overload never sets UserTranslation, so it stays null. IsTranslated
            // stays false unless the bTranslated overload is used.
            this.Key = strKey.TrimEnd(new char[0]);
            this.BasedOnTranslation = strBasedOnTranslation;
            this.Module = strModule;
			this.Client = type;
        }

		/// <summary>
        /// Creates an instance of a CustomTranslation object.
        /// </summary>
        /// <param name="strKey">Key for the translation.</param>
        /// <param name="strBasedOnTranslation">Actual translation the custom translation is based on.</param>
		/// <param name="type">The type of client this translation is to be used with.</param>
        /// <param name="strModule">Module (software component) the key is used in.</param>
		/// <param name="bTranslated">Indicates that a template may have this flag set.</param>
        public CustomTranslation(string strKey, string strBasedOnTranslation, String strModule, CustomTranslationType type, bool bTranslated)
		{
            this.Key = strKey.TrimEnd(new char[0]);
            this.BasedOnTranslation = strBasedOnTranslation;
			this.Module = strModule;
			this.Client = type;
            // A template can be flagged as translated even though UserTranslation is null.
            this.IsTranslated = bTranslated;
		}

        /// <summary>
        /// The names of the serialized properties form the stored JSON shape. Renaming one stops
        /// existing data from loading into it.
        /// </summary>
        [Serialize]
        /// <summary>
        /// Key of translation.
        /// </summary>
        public String Key { get; set; }

        [Serialize]
        /// <summary>
        /// Actual translation the user translation is based on.
        /// </summary>
        public String BasedOnTranslation { get; set; }

        [Serialize]
        /// <summary>
        /// User translation.
        /// </summary>
        public String UserTranslation { get; set; }

        [Serialize]
        /// <summary>
        /// Module (software component) the key is used in.
        /// </summary>
        public String Module { get; set; }

		[Serialize]
        /// <summary>
        /// The type of client this translation is to be used with.
        /// </summary>
		public CustomTranslationType Client { get; set; }

        /// <summary>
        /// Defaults to false in every constructor without a bTranslated parameter.
        /// </summary>
        [Serialize]
        /// <summary>
        /// Value indicating whether this custom translation should be used (when it exists). 
        /// Must be "true" for templates as there may not exist a user translation.
        /// </summary>
        public bool IsTranslated { get; set; }
        #region IJsonImportable Members
        /// <summary>
        /// Deserialize a serialized CustomTranslation.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reader"></param>
        public void Import(ImportContext context, JsonReader reader)
        {            
            // Fills this existing instance from the reader instead of creating a new object, so
            // any property missing from the JSON keeps its current value.
            Json.Deserialize(this, reader);
        }

        #endregion

        #region IJsonExportable Members
        /// <summary>
        /// Serialize a CustomTranslation.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        public void Export(ExportContext context, JsonWriter writer)
        {
            // Writes the properties marked for serialization. The result should round-trip through
            // Import.
            Json.Serialize(this, writer);
        }
        #endregion
    }

    
}
