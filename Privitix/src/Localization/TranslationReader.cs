/*
 * Read-side business object that takes its translation reader DAO from the localization DAO
 * factory at construction and forwards each query to it unchanged.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Localization
{
	using Privitix.DAO;
	using Privitix.Localization.DAO;

	public class TranslationReader : BOReaderBase
	{
		public TranslationReader()
		{
			DaoBaseObject = LocalizationDAOFactory.GetDAOFactory().GetTranslationReaderDAO();
		}

		/// <summary>
		/// Casts the stored DAO back to the reader type the constructor installed.
		/// </summary>
		public TranslationReaderDAO DAO
		{
			get
			{
				return (TranslationReaderDAO)DaoBaseObject;
			}
		}

		public IEnumerable<TranslationEntry> GetTranslationsForLanguage(int iLanguageID)
		{
			return DAO.GetTranslationsForLanguage(iLanguageID);
		}

		public IEnumerable<String> GetModulesForLanguage(int iLanguageID)
		{
			return DAO.GetModulesForLanguage(iLanguageID);
		}

		/// <summary>
		/// Same as the four-argument overload with bExclusive false.
		/// </summary>
		public IEnumerable<TranslationEntry> GetTranslationsForModule(int iLanguageID, String strModule, CustomTranslationType type)
		{
			return GetTranslationsForModule(iLanguageID, strModule, type, false);
		}

		public IEnumerable<TranslationEntry> GetTranslationsForModule(int iLanguageID, String strModule, CustomTranslationType type, bool bExclusive)
		{
			return DAO.GetTranslationsForModule(iLanguageID, strModule, type, bExclusive);
		}
	}
}
