using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace Privitix.Message.DAO
{
	/// <summary>
	/// Reads message provider types, skipping deleted types and deleted providers.
	/// </summary>
	public abstract class ProviderReaderDAOSQL : TypeInstanceReaderDAOSQL
	{
		bool m_bEnabled = false;

		public ProviderReaderDAOSQL() : base()
		{
			// Empty
		}

		/// <summary>
		/// Only stores the flag; it takes effect when the SQL is next built by GetSqlCommand.
		/// </summary>
		public void LoadEnabled(bool bEnabled)
		{
			m_bEnabled = bEnabled;
		}

		/// <summary>
		/// Returns the sql - is to be used when only the instance information is needed in this reader
		/// (i.e for the CustomReader). This is customized to handle enabled.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return "SELECT * \r\n" +
					"\t\t\t\t\t   FROM loadable_type t \r\n" +
					"\t\t\t\t\t\t\tJOIN message_provider mp \r\n" +
					"\t\t\t\t\t\t\t  ON mp.type_id = t.type_id\r\n" +
					"\t\t\t\t\t  WHERE t.deleted = 0 \r\n" +
					"\t\t\t\t\t        AND (mp.deleted IS NULL OR mp.deleted = 0)" + 
					(m_bEnabled ? " AND enabled = 1" : "");
		}

	}
}
