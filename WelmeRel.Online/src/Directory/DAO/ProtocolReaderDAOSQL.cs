using System.Data;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
	public abstract class ProtocolReaderDAOSQL : DAOReaderBase
	{
		private const string TABLE_NAME = "protocol";		
		private string m_strSQL;
		



		protected ProtocolReaderDAOSQL()
		{}
		
		public IEnumerable<ProtocolBag> GetAll()
		{
			// The LEFT JOIN gives one row per command of a protocol. The ORDER BY keeps all rows
			// of a protocol next to each other, and the grouping in ExecuteProtocolReader depends
			// on that.
			m_strSQL = "SELECT p.*, gc.name AS command_name FROM protocol p " +
						 "LEFT JOIN gate_command gc ON p.name = gc.namespace " +
						 "ORDER BY p.protocol_id";

			return ExecuteProtocolReader();
		}

		

		/// <summary>
		/// Folds consecutive rows that share a protocol_id into one ProtocolBag. A change of id
		/// closes the previous group.
		/// </summary>
		protected IEnumerable<ProtocolBag> ExecuteProtocolReader()
		{
			string strCurrentProtocol = null;
			string strName = null;
			string strDescription = null;
			List<string> localProperties = new List<string>();
			
			foreach (IDataReader dr in Execute())
			{
				// A null strCurrentProtocol means no row has been seen yet, so nothing is yielded
				// before the first group.
				if (strCurrentProtocol != null && strCurrentProtocol != GetString(dr, "protocol_id"))
				{
					yield return new ProtocolBag(strCurrentProtocol, strName, strDescription, new ProtocolPropertiesBag(localProperties));
					localProperties.Clear();
				}
				// Always add to the properties
				localProperties.Add(GetString(dr, "command_name"));

				// Set these for every row as we don't know in what order they will come.
				strCurrentProtocol = GetString(dr, "protocol_id");
				strName = GetString(dr, "name");
				strDescription = GetString(dr, "description");
			}

			// Yields the last group, which no later id change closes. An empty result yields
			// nothing.
			if (strCurrentProtocol != null)
			{
				yield return new ProtocolBag(strCurrentProtocol, strName, strDescription, new ProtocolPropertiesBag(localProperties));
			}
		}

		#region Methods that deliver DataReaderBases to the other classes

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		#endregion
	}
}
