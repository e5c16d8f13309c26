/*
 * Write-side business object: the constructor installs a translation write DAO from the factory,
 * and every property and LoadTranslation pass straight to it, so the DAO holds all state.
 */
using System;

namespace Privitix.Localization
{
	using Privitix.DAO;
	using Privitix.Localization.DAO;

	public class TranslationWriter : BOItem
	{
		public TranslationWriter()
		{
			SetDaoObject(LocalizationDAOFactory.GetDAOFactory().GetTranslationWriteDAO());
		}

		/// <summary>
		/// Language, key, module and the client and server flags go to the DAO unchanged; it
		/// decides what is loaded.
		/// </summary>
		public void LoadTranslation(int iLanguageID, String strKeyPhrase, String strModule, bool bClient, bool bServer)
		{
			DAO.LoadTranslation(iLanguageID, strKeyPhrase, strModule, bClient, bServer);
		}
		private TranslationWriterDAO DAO
		{
			get
			{
				return (TranslationWriterDAO)DaoBaseObject;
			}
		}

		/// <summary>
		/// Write-only: hands a whole entry to the DAO.
		/// </summary>
		public TranslationEntry Entry
		{
			set
			{
				DAO.Entry = value;
			}
		}

		public int TranslationID
		{
			get { return DAO.TranslationID; }
			set { DAO.TranslationID = value; }
		}

		public int LanguageID
		{
			get { return DAO.LanguageID; }
			set { DAO.LanguageID = value; }
		}

		public String KeyPhrase
		{
			get { return DAO.KeyPhrase; }
			set { DAO.KeyPhrase = value; }
		}

		public String Translation
		{
			get { return DAO.Translation; }
			set { DAO.Translation = value; }
		}

		public String Module
		{
			get { return DAO.Module; }
			set { DAO.Module = value; }
		}

		public CustomTranslationType Type
		{
			get { return DAO.Type; }
			set { DAO.Type = value; }
		}
	}
}
