/*
 * Reads language entries through a DAO taken from the localization DAO factory. It exposes all,
 * local or server languages, and looks one up by GUID. GetByApplication labels each language with
 * its application name, or as a server language when it has none.
 */
namespace Privitix.Localization
{
	using Privitix.Directory;
	using Privitix.DAO;
    using System.Collections.Generic;
    using System;
    using Privitix.Localization.DAO;

	public class LanguageReader : BOReaderBase, IBORepresentationReader, IBORepresentationReaderTypeProvider
	{
		public LanguageReader()
		{
			// Every query method casts this base-class object back to LanguageReaderDAO through
			// the DAO property.
			DaoBaseObject = LocalizationDAOFactory.GetDAOFactory().GetLanguageReaderDAO();
		}

		public LanguageReaderDAO DAO
		{
			get
			{
				return (LanguageReaderDAO)DaoBaseObject;
			}
		}

		public IEnumerable<LanguageEntry> GetLanguages()
		{
			return this.DAO.GetLanguages();
		}

		public IEnumerable<LanguageEntry> GetLocalLanguages()
		{
			return this.DAO.GetLocalLanguages();
		}

		public IEnumerable<LanguageEntry> GetServerLanguages()
		{
			return this.DAO.GetServerLanguages();
		}

		public virtual IEnumerable<IBORepresentation> GetByApplication (int iApplicationID)
		{
			IEnumerable<LanguageEntry> enumerable = GetLanguages ();
			foreach ( LanguageEntry languageEntry in enumerable )
			{
				LanguageEntry localizedLanguageEntry = new LanguageEntry ();
				localizedLanguageEntry.ID = languageEntry.ID;
                // A new entry is yielded with only the ID and the labelled name set; the DAO
                // entries are left unchanged.
                if (languageEntry.ApplicationName != null)//The language is local to an application.
                    localizedLanguageEntry.Name = ( languageEntry.Name + " (" + languageEntry.ApplicationName + ")" );
                else //The language is a server language.
                    localizedLanguageEntry.Name = (languageEntry.Name + " (Server Language)");
                yield return localizedLanguageEntry;
			}
		}

		public LanguageEntry GetLanguageByGuid( Guid guid )
		{
			return this.DAO.GetLanguageByGuid( guid );
		}

		public System.Type RepresentingBOType
		{
			get 
			{
				return typeof (LanguageWriter);
			}
		}
	}
}
