using System;

using Privitix.Serialization;
using Jayrock.Json;
using Jayrock.Json.Conversion;


namespace Privitix.Localization
{
    /// <summary>
    /// Language data
    /// </summary>
    [Serialize]
    public class LanguageEntry : IJsonImportable, IJsonExportable, IBORepresentation
    {
        /// <summary>
        /// Leaves every property at its default: ID 0, empty Guids, null strings.
        /// </summary>
        public LanguageEntry()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strName">The name of the language</param>
        /// <param name="guid">The guid of the language</param>
        /// <param name="basedOnGuid">The guid of the language the language is based on</param>
        /// <param name="iApplicationID">The application ID</param>
        /// <param name="strAuthor">Author of the translation</param>
        /// <param name="strNote">Note regarding the translation</param>
        /// <param name="bLocal">Flag if the language is available or required to be downloaded</param>
		public LanguageEntry(string strName, Guid guid, Guid basedOnGuid, int iApplicationID, string strAuthor, string strNote, bool bLocal)
		{
			// ID is not set and stays 0. ApplicationName stays null.
			this.Name = strName;
			this.GUID = guid;
			this.BasedOn = basedOnGuid;
			// This is set to an empty string rather than left null, unlike ApplicationName.
			this.BasedOnName = "";
			this.Local = bLocal;
			this.ApplicationID = iApplicationID;
            this.Author = strAuthor;
            this.Note = strNote;
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iLanguageID">ID for the language</param>
        /// <param name="strName">The name of the language</param>
        /// <param name="guid">The guid of the language</param>
        /// <param name="strBasedOnName">The name of the language the language is based on</param>
        /// <param name="basedOnGuid">The guid of the language the language is based on</param>
		/// <param name="bLocal">Flag if the language is available or required to be downloaded</param>
		/// <param name="iApplicationID">The application the language is for</param>
        /// <param name="strAppName">Application name</param>
        /// <param name="strAuthor">Author of the translation</param>
        /// <param name="strNote">Note regarding the translation</param>
		public LanguageEntry(int iLanguageID, string strName, Guid guid, string strBasedOnName, Guid basedOnGuid, bool bLocal, int iApplicationID, string strAppName, string strAuthor, string strNote)
		{
			// This is the only constructor that sets ID and ApplicationName.
			this.ID = iLanguageID;
			this.GUID = guid;
			this.Name = strName;
			this.BasedOn = basedOnGuid;
			this.BasedOnName = strBasedOnName;
			this.Local = bLocal;
			this.ApplicationID = iApplicationID;
            this.ApplicationName = strAppName;
            this.Author = strAuthor;
            this.Note = strNote;
		}

        /// <summary>
        /// Get the serialized language ID
        /// </summary>
        [Serialize("id")]
        public int ID { get; set; }

        /// <summary>
        /// Get the serialized name of the language
        /// </summary>
        [Serialize("name")]
        public string Name { get; set; }

        /// <summary>
        /// Get the serialized guid of the language
        /// </summary>
        [Serialize("guid")]
        public Guid GUID { get; set; }
                
        /// <summary>
        /// Holds Guid.Empty when no base language was given.
        /// </summary>
        [Serialize("basedOn")]
        public Guid BasedOn { get; set; }

        /// <summary>
        /// This is the only property with no explicit JSON name, so its key differs from the
        /// camel-case names around it. Renaming it changes the stored key.
        /// </summary>
        [Serialize]
        public string BasedOnName { get; set; }

        [Serialize("local")]
        public bool Local { get; set; }

        /// <summary>
        /// The JSON keys are "appID" and "applicationName", not the property names. Stored data
        /// depends on these strings.
        /// </summary>
        [Serialize("appID")]
        public int ApplicationID { get; set; }

        [Serialize("applicationName")]
        public string ApplicationName { get; set; }

        [Serialize("author")]
        public string Author { get; set; }

        [Serialize("note")]
        public string Note { get; set; }

		
		
        #region IJsonImportable Members

        public void Import(ImportContext context, JsonReader reader)
        {            
            // Populates this instance in place. Fields absent from the input keep the values
            // already set.
            Serialization.Json.Deserialize(this, reader);
        }

        #endregion

        #region IJsonExportable Members

        public void Export(ExportContext context, JsonWriter writer)
        {
            Serialization.Json.Serialize(this, writer);
        }

        #endregion

        #region IBORepresentation Members
        public Type RepresentingBOType
        {
            // Ties this entry to LanguageWriter as the business object it represents.
            get { return typeof(LanguageWriter); }
        }

        public string Description
        {
            get { return "Language entry"; }
        }

        #endregion
    }
}
