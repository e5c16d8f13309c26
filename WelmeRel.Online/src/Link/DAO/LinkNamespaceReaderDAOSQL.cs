/*
 * Reads rows of the link_namespace table into a list of LinkNamespace objects. GetByName and
 * GetAll store their SQL in m_strSQL, and ExecuteReader runs it through the base Execute, which
 * obtains the text from GetSqlCommand. Each call overwrites the shared SQL field, so one instance
 * should not run two queries at the same time.
 */
namespace WelmeRel.Online.Link.DAO
{
	#region Using Directives

	using System.Data;
	using System.Data.Common;
	using System.Collections.Generic;
	using Privitix.DAO;

	#endregion

	public class LinkNamespaceReaderDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Holds the SQL for the current query. It is null until GetByName or GetAll sets it.
		/// </summary>
		private string m_strSQL = null;

		public LinkNamespaceReaderDAOSQL()
		{
			// Intentionally left blank.
		}

		#region properties
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
		#endregion

		protected List<LinkNamespace> ExecuteReader()
		{
			List<LinkNamespace> listRecords = new List<LinkNamespace>();

			foreach (IDataReader row in Execute())
			{
				int iID = GetInteger(row, "link_ns_id");
				// This is a linear search over the rows already added. A row whose link_ns_id is
				// already in the list is skipped, so the first row for each ID wins.
				int i = listRecords.FindIndex(delegate(LinkNamespace x)
				{
					return x.ID == iID;
				});

				if (i == -1)
				{
					i = listRecords.Count;

					listRecords.Add(new LinkNamespace(
						iID, 
						GetString("name"), 
						GetInteger("application_id"),
						GetBool("auto_logout"),
						GetInteger("msg_field_id")));
				}
			}

			return listRecords;
		}

		#region public methods

		internal List<LinkNamespace> GetByName(string strName)
		{
			// The name is passed through EscapeString before it is placed inside the quoted SQL
			// literal.
			m_strSQL = "SELECT * FROM link_namespace WHERE name = '" + EscapeString(strName) + "'";
			return ExecuteReader();
		}

		internal List<LinkNamespace> GetAll()
		{
			m_strSQL = "SELECT * FROM link_namespace";
			return ExecuteReader();
		}
		#endregion
	}
}
