/*
 * Loads and edits one localization_translation row through the DAOItem base and exposes its
 * columns as typed properties. Rows are loaded either by id or by language, trimmed key phrase,
 * module and exact client/server flags. The two flag columns are mapped to and from a
 * CustomTranslationType.
 */
using System;

using Privitix.DAO;

namespace Privitix.Localization.DAO
{
	public abstract class TranslationWriterDAO : DAOItem
	{
		#region Data

		private const string translationTable = "localization_translation";
		private const string languageTable = "localization_language";

		#endregion

		public TranslationWriterDAO()
			: base(translationTable)
		{
		}

		/// <summary>
		/// Write-only; copies every field of the entry into the row, including its id.
		/// </summary>
		public TranslationEntry Entry
		{
			set
			{
				TranslationID = value.TranslationID;
				LanguageID = value.LanguageID;
				KeyPhrase = value.KeyPhrase;
				Translation = value.Translation;
				Module = value.Module;
				Type = value.Type;
			}
		}

		public int TranslationID
		{
			get { return GetInteger("translation_id"); }
			set { SetInteger("translation_id", value); }
		}

		public int LanguageID
		{
			get { return GetInteger("language_id"); }
			set { SetInteger("language_id", value); }
		}

		public string KeyPhrase
		{
			get { return GetString("key_phrase"); }
			set { SetString("key_phrase", value); }
		}

		public string Translation
		{
			get { return GetString("translation"); }
			set { SetString("translation", value); }
		}

		public string Module
		{
			get { return GetString("module"); }
			set { SetString("module", value); }
		}

		public CustomTranslationType Type
		{
			// Both flags give ClientServer and the client flag alone gives Client; any other
			// combination, including neither flag, reads as Server.
			get
			{
				bool bClient = GetBool("client");
				bool bServer = GetBool("server");
				if (bClient && bServer)
				{
					return CustomTranslationType.ClientServer;
				}
				else if (bClient)
				{
					return CustomTranslationType.Client;
				}
				else
				{
					return CustomTranslationType.Server;
				}
			}
			set
			{
				// ClientServer sets both flags, while Client or Server sets only its own. Any
				// other value clears both flags, which then reads back as Server.
				if (value == CustomTranslationType.Client || value == CustomTranslationType.ClientServer)
				{
					SetBool("client", true);
				}
				else
				{
					SetBool("client", false);
				}

				if (value == CustomTranslationType.Server || value == CustomTranslationType.ClientServer)
				{
					SetBool("server", true);
				}
				else
				{
					SetBool("server", false);
				}
			}
		}

		/// <summary>
		/// The flags must match exactly, so asking for client only does not find a row marked for
		/// both client and server.
		/// </summary>
		public virtual void LoadTranslation(int iLanguageID, string strKeyPhrase, string strModule, bool bClient, bool bServer)
		{
			String strSqlCommand =
				"SELECT * " +
				"FROM localization_translation " +
				"WHERE language_id = " + iLanguageID + " " +
				"AND RTRIM(key_phrase) = '" + EscapeString(strKeyPhrase).TrimEnd(new char[] { }) + "' " + // Make sure key phrase is trimmed so that '{1}' and '{1} ' doesn't collide
				"AND module = '" + EscapeString(strModule) + "' " +
				"AND client = " + (bClient ? "1" : "0") + " " +
				"AND server = " + (bServer ? "1" : "0");
			Fill(strSqlCommand);
		}
		
		#region BusinessObject

		/// <summary>
		/// Returns an empty string, and assignments are ignored.
		/// </summary>
		public override string BOType
		{
			get { return String.Empty; }
			set { }
		}

		public override void LoadByID(int iTranslationID)
		{
			String strSqlCommand =
				"SELECT * " +
				"FROM localization_translation " +
				"WHERE translation_id = " + iTranslationID;

			Fill(strSqlCommand);

			// A missing id throws here instead of leaving an empty writer.
			if (IsBaseEmpty)
			{
				// The translation can't be found? Can't create a writer, just throw an error.
				throw new Exception("The translation was not found.");
			}
		}

		#endregion
	}
}
