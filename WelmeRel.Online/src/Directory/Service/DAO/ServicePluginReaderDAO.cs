/*
 * Reads service plugin types joined with their loadable type, skipping deleted ones and, after
 * LoadEnabled(true), disabled ones.
 */
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Directory.Service.DAO
{
	public class ServicePluginReaderDAO : TypeInstanceReaderDAOSQL
	{
		public void LoadEnabled(bool bEnabled)
		{
			m_bLoadEnabled = bEnabled;
		}

		protected override string GetSqlCommand()
		{
			// The filter is read when the SQL is built, so LoadEnabled must be called first.
			return "SELECT * FROM loadable_type t JOIN service_plugin sp ON t.type_id = sp.type_id " +
				"WHERE t.deleted = 0 " + (m_bLoadEnabled ? " AND enabled = 1 " : "");
		}

		private bool m_bLoadEnabled = false;
	}
}
