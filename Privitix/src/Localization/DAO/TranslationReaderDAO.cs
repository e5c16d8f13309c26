/*
 * Reads translation rows for a language, optionally narrowed to a module and a client/server flag,
 * and turns each row into a TranslationEntry. Each method stores its SQL in a field that
 * GetSqlCommand hands to the base class's Execute, then yields the rows one by one.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Privitix.DAO;

namespace Privitix.Localization.DAO
{
	public class TranslationReaderDAO : DAOReaderBase
	{
		#region Data

		private const string translationTable = "localization_translation";

		#endregion

		/// <summary>
		/// Because this is an iterator, the command is set only when enumeration begins, not when
		/// the method is called.
		/// </summary>
		public IEnumerable<TranslationEntry> GetTranslationsForLanguage(int iLanguageID)
		{
			m_strSqlCommand = String.Concat("SELECT * FROM localization_translation WHERE language_id = ", iLanguageID);

			foreach (IDataReader dr in Execute())
			{
				yield return m_parseTableLine(dr);
			}
		}

		public IEnumerable<string> GetModulesForLanguage(int iLanguageID)
		{
			m_strSqlCommand = String.Concat("SELECT DISTINCT module FROM localization_translation WHERE language_id = ", iLanguageID, " ORDER BY module");

			foreach (IDataReader dr in Execute())
			{
				yield return GetString(dr, "module");
			}
		}

		public IEnumerable<TranslationEntry> GetTranslationsForModule(int iLanguageID, string strModule, CustomTranslationType type, bool bExclusive)
		{
			String strTypeCondition;

			// Client and Server require their own flag and, when bExclusive is set, the other flag
			// cleared; any other type requires both flags.
			if (type == CustomTranslationType.Client)
			{
				strTypeCondition = "AND client = 1 ";
				if (bExclusive)
				{
					strTypeCondition += "AND server = 0 ";
				}
			}
			else if (type == CustomTranslationType.Server)
			{
				strTypeCondition = "AND server = 1 ";
				if (bExclusive)
				{
					strTypeCondition += "AND client = 0 ";
				}
			}
			else
			{
				strTypeCondition = "AND client = 1 AND server = 1 ";
			}

			m_strSqlCommand = String.Concat(
				"SELECT * FROM localization_translation WHERE language_id = ", iLanguageID,
				" AND module = '", EscapeString(strModule), "' ",
				strTypeCondition,
				"ORDER BY key_phrase"
			);

			foreach (IDataReader dr in Execute())
			{
				yield return m_parseTableLine(dr);
			}
		}

		private TranslationEntry m_parseTableLine(IDataReader dr)
		{
			bool bClient = GetBool(dr, "client");
			bool bServer = GetBool(dr, "server");

			CustomTranslationType type;

			// A row with neither flag set also maps to Server.
			if (bClient && bServer)
			{
				type = CustomTranslationType.ClientServer;
			}
			else if (bClient)
			{
				type = CustomTranslationType.Client;
			}
			else
			{
				type = CustomTranslationType.Server;
			}

			TranslationEntry entry = new TranslationEntry(
			GetInteger(dr, "translation_id"),
			GetInteger(dr, "language_id"),
			GetString(dr, "key_phrase"),
			GetString(dr, "translation"),
			GetString(dr, "module"),
			type);

			return entry;
		}

		#region Command

		/// <summary>
		/// Holds the command built by the last query method to start; it is null until one of them
		/// runs.
		/// </summary>
		private string m_strSqlCommand = null;
		protected override string GetSqlCommand()
		{
			return m_strSqlCommand;
		}

		#endregion
	}
}
