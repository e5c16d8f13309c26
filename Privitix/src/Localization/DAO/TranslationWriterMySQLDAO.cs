/*
 * Declares MySQL and MSSQL writers that add nothing to TranslationWriterDAO's behaviour.
 */
using Privitix.DAO;

namespace Privitix.Localization.DAO
{
	public class TranslationWriterMySQLDAO : TranslationWriterDAO
	{
	}

	public class TranslationWriterMSSQLDAO : TranslationWriterDAO
	{
	}
}
