using System;

using Privitix.Localization.DAO;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.ObjectEvent;
using Privitix.Templating;

namespace Privitix.Localization
{
	/// <summary>
	/// Class writing strings to a specific language
	/// </summary>
	public class LanguageWriter : EventPublishingBOItem, IApplicationAwarePublisher, ITemplate
    {
        /// <summary>
        /// The DAO is fetched from the factory on every construction, so all properties below read
        /// and write that DAO's fields and nothing is held on this object itself.
        /// </summary>
        public LanguageWriter()
        {
            // Get DAO from factory...
            SetDaoObject(LocalizationDAOFactory.GetDAOFactory().GetLanguageWriteDAO());
        }
#region Properties

        #region Language properties
        /// <summary>
        /// Get the DAO object for the writer class
        /// </summary>
        private LanguageWriterDAO DAO { get { return (LanguageWriterDAO)DaoBaseObject; } }

        /// <summary>
        /// Entry stores information about what translation to write next..
        /// </summary>
        public LanguageEntry Entry { set { DAO.Entry = value; } }

        /// <summary>
        /// Load all strings from a specific language
        /// </summary>
        /// <param name="guid"></param>
        public void LoadLanguage(Guid guid) { DAO.LoadLanguage(guid); }

        /// <summary>
        /// Clear all translations from a language
        /// </summary>
        public void ClearTranslationsFromLanguage() { DAO.ClearTranslationsFromLanguage(); }

        /// <summary>
        /// Get/set the ID of the language.. This is the identifier for the database.
        /// </summary>
        public int ID
        {
            get { return DAO.LanguageID; }
            set { DAO.LanguageID = value; }
        }

        /// <summary>
        /// Get/set the Name of the language
        /// </summary>
        public string LanguageName
        {
            get { return DAO.Name; }
            set { DAO.Name = value; }       
        }

        /// <summary>
        /// Get/set the GUID of the language
        /// </summary>
        public Guid LanguageGuid
        {
            get
            {
                string strGuid = DAO.GUID;

                // A missing GUID reads back as Guid.Empty; a non-null string that is not a valid
                // GUID makes the Guid constructor throw a FormatException.
                return strGuid == null ? Guid.Empty : new Guid(strGuid);
            }
            set { DAO.GUID = value.ToString(); }
        }

        /// <summary>
        /// Get/set the BasedOn value
        /// </summary>
        public Guid BasedOn
        {
            get
            {
                string strBasedOn = DAO.BasedOn;

                // Same rule as LanguageGuid: null gives Guid.Empty, malformed text throws.
                return strBasedOn == null ? Guid.Empty : new Guid(strBasedOn);
            }
            set { DAO.BasedOn = value.ToString(); }
        }

        public bool Local
        {
            get
            {
                return DAO.Local;
            }
            set
            {
                DAO.Local = value;
            }
        }

        /// <summary>
        /// Get/set the ApplicationID value
        /// </summary>
        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
            set { DAO.ApplicationID = value; }
        }

        public string Author
        {
            get
            {
                return DAO.Author;
            }
            set
            {
                DAO.Author = value;
            }
        }

        public string Note
        {
            get
            {
                return DAO.Note;
            }
            set
            {
                DAO.Note = value;
            }
        }
        #endregion

        #region ApplicationAware implementation...
        public int GetApplicationID()
        {
            return this.ApplicationID;
        }
        #endregion

        #endregion

        #region Update

        /// <summary>
        /// Update the language strings that have been added or edited. And possiby publish the information to other subscribers.
        /// </summary>
        public override void Update()
        {
            // Save Is New flag for publishing...
            bool bNew = IsNew;

            // Update database..
            base.Update();

            // No update event is signalled while importing.
            if ( !Importing )
            {
				ObjectEventManager eventManager = new ObjectEventManager();
                eventManager.Signal( this, OBJECT_EVENT_OPERATION_UPDATE, new object[] { this.LanguageGuid, bNew } );
            }
        }
        #endregion

        #region Template implementation
        static readonly Guid LANGUAGE_TEMPLATE_NS_GUID = new Guid( "{EEE14176-584E-4906-86B9-2D2BEB8F199B}" );
 
        protected override Guid TemplateGuid
        {
            // The template GUID comes from the namespace GUID plus the name, so renaming a
            // language changes its template identity.
            get { return TemplateManager.CreateGuid( LANGUAGE_TEMPLATE_NS_GUID, this.LanguageName ); }
        }

        public void ExportObjectDataXML( TemplateXmlWriter writer, TemplateExportContext context )
        {
            writer.WriteValue( "GUID", this.LanguageGuid );
            writer.WriteValue( "Name", this.LanguageName );
        }

        /// <summary>
        /// Loads the language by GUID and only fills in defaults when nothing was found; an
        /// existing language keeps its name, author and base.
        /// </summary>
        public void ImportObjectDataXML( TemplateXmlNode node, TemplateImportContext context )
        {
            Guid guid = new Guid( node.ReadValue<String>( "GUID" ) );
            LoadLanguage( guid );

            // A null name after LoadLanguage is treated as "no such language in storage".
            if ( LanguageName == null ) // create new language
            {
                // A language created by import belongs to no application and is based on English.
                ApplicationID = 0;
                LanguageGuid = guid;
                LanguageName = node.ReadValue<String>( "Name" );
                Author = "System";
                BasedOn = Language.EnglishGUID;
            }

            // NOTE: We DO NOT do ClearTranslationsFromLanguage(); here. The language is handled by the caller
        }

        public override bool TemplateSkipObject { get { return true; } }
        #endregion
    }
}
