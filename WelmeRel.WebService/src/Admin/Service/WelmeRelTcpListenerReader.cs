using Privitix.DAO;
using System.Data;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Admin.Service
{
	/// <summary>
	/// A class with device listener data retrieve functionality for WelmeRelTcpListener.
	/// </summary>
	public class WelmeRelTcpListenerReader : DAOReaderBase
	{
		private string m_strSQL;
		/// <summary>
		/// Returns SQL to be executed by the base Reader class.
		/// <seealso cref="DAOReaderBase"/>
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		/// <summary>
		/// Retrieves data from the database based on the WelmeRelTcpListener definition.
		/// </summary>
		public int GetWelmeRelTcpPort()
		{
			// Matches the listener by the listener type's full name, so renaming or moving
			// WelmeRelTcpListener breaks the lookup.
			m_strSQL = @"SELECT lst.server_port 
							FROM listener lst 
							JOIN loadable_type lt ON lst.type_id = lt.type_id
							WHERE lt.type_name = '" + typeof(WelmeRelTcpListener) + "'";
			// Only the first matching row is used; with several listeners of this type the result
			// depends on row order.
			foreach (IDataReader dr in Execute())
			{
				return DAOReaderBase.GetInteger(dr, "server_port");
			}
			// Zero signals that no listener of this type is registered.
			return 0;
		}

		/// <summary>
		/// Retrieves data from the database based on the WelmeRelTcpListener definition.
		/// </summary>
		public int GetGpsGatTcpListenerId()
		{
			// Same match as the port query; only the selected column differs.
			m_strSQL = @"SELECT lst.listener_id 
							FROM listener lst 
							JOIN loadable_type lt ON lst.type_id = lt.type_id
							WHERE lt.type_name = '" + typeof(WelmeRelTcpListener) + "'";
			foreach (IDataReader dr in Execute())
			{
				return Privitix.DAO.DAOReaderBase.GetInteger(dr, "listener_id");
			}
			return 0;
		}
	}
}
