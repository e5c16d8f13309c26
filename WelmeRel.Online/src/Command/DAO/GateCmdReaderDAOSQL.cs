/*
 * Builds the SQL for listing enabled, non-deleted gate commands together with their loadable_type
 * row. The listing is filtered by whichever setter was called last. Each setter first clears every
 * filter through m_ResetParams, so filters from earlier calls never combine. GetSqlCommand adds
 * one condition per field that holds a non-default value, and it filters on direction unless
 * m_bAnyDirection is set.
 */
using System;
using System.Text;
using Privitix;
using Privitix.Reflection;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Command.DAO
{
	/// <summary>
	/// Summary description for GateCmdReaderDAOSQL.
	/// </summary>
	public abstract class GateCmdReaderDAOSQL : TypeInstanceReaderDAOSQL
	{

        #region Member Variables

		/// <summary>
		/// Zero and null mean "no filter" for the fields below. Before any setter runs, all fields
		/// are default, so the query returns only incoming commands (outgoing = 0).
		/// </summary>
		bool m_bOutgoing;
		string m_strNamespace;
		int m_iDeviceDefID;
		int m_iCommandID;
		string m_strCommandName;
		bool m_bAnyDirection;
        #endregion

        #region Methods

		/// <summary>
		/// Select a single command by its ID.
		/// </summary>
		/// <param name="iCommandID"></param>
		public void SetCommandID(int iCommandID)
		{
			// Zero is rejected because zero is the value that disables the ID filter, so it would
			// list every command instead of one.
			if (iCommandID == 0)
			{
				throw new ArgumentException("CommandID cannot be 0");
			}

			m_ResetParams();
			m_iCommandID = iCommandID;
			m_bAnyDirection = true;
		}

		/// <summary>
		/// Set the query parameters.
		/// </summary>
		/// <param name="bOutgoing"></param>
		public void SetParameters(bool bOutgoing)
		{
			m_ResetParams();
			m_bOutgoing = bOutgoing;
		}

		/// <summary>
		/// Set the query parameters.
		/// </summary>
		/// <param name="bOutgoing"></param>
		/// <param name="strNamespace"></param>
		public void SetParameters(bool bOutgoing, string strNamespace)
		{
			m_ResetParams();
			m_bOutgoing = bOutgoing;
			m_strNamespace = strNamespace;
		}

		/// <summary>
		/// Set the query parameters.
		/// </summary>
		/// <param name="bOutgoing"></param>
		/// <param name="strNamespace"></param>
		/// <param name="iDeviceDefID"></param>
		public void SetParameters(bool bOutgoing, string strNamespace, int iDeviceDefID)
		{
			m_ResetParams();
			m_bOutgoing = bOutgoing;
			m_strNamespace = strNamespace;
			m_iDeviceDefID = iDeviceDefID;
		}

		/// <summary>
		/// Set the query parameters.
		/// </summary>
		/// <param name="iDeviceDefID"></param>
		/// <param name="strCommandName"></param>
		public void SetParameters(int iDeviceDefID, string strCommandName)
		{
			m_ResetParams();
			m_strCommandName = strCommandName;
			m_iDeviceDefID = iDeviceDefID;
			m_bAnyDirection = true;
		}

		/// <summary>
		/// This leaves only the enabled and not-deleted conditions, in both directions.
		/// </summary>
		public void SetLoadAll()
		{
			m_ResetParams();
			m_bAnyDirection = true;
		}

		private void m_ResetParams()
		{
			m_bOutgoing = false;
			m_strNamespace = null;

			m_iDeviceDefID = 0;
			m_iCommandID = 0;
			m_strCommandName = null;
			m_bAnyDirection = false;
		}

		/// <summary>
		/// For example, SetParameters(true, "WelmeRel") produces the base query, then "WHERE
		/// gc.enabled = 1 AND lt.deleted = 0 AND gc.outgoing = 1 AND gc.namespace = 'WelmeRel'".
		/// </summary>
		protected override string GetSqlCommand()
		{
			StringBuilder strSQL = new StringBuilder();

            strSQL.Append("SELECT * FROM loadable_type lt INNER JOIN gate_command gc ON gc.type_id = lt.type_id");

			// The device_def_gate_command join is added only when filtering by device definition,
			// because its dev_def_id condition needs the join.
			if (m_iDeviceDefID != 0)
			{
				strSQL.Append(" INNER JOIN device_def_gate_command ddgc ON ddgc.gate_command_id = gc.gate_command_id");
			}

			strSQL.Append(" WHERE gc.enabled = 1 AND lt.deleted = 0");

			if (m_iDeviceDefID != 0)
			{
				strSQL.AppendFormat(" AND ddgc.dev_def_id = {0}", m_iDeviceDefID);
			}

			if (m_strCommandName != null)
			{
				// String filters go through EscapeString. Numeric filters are formatted directly.
				strSQL.AppendFormat(" AND gc.name = '{0}'", EscapeString(m_strCommandName));
			}

			if (m_iCommandID != 0)
			{
				strSQL.AppendFormat(" AND gc.gate_command_id = {0}", m_iCommandID);
			}

			if (!m_bAnyDirection)
			{
				strSQL.AppendFormat(" AND gc.outgoing = {0}", m_bOutgoing ? 1 : 0);
			}

			if (m_strNamespace != null)
			{
				strSQL.AppendFormat(" AND gc.namespace = '{0}'", EscapeString(m_strNamespace));
			}
			return strSQL.ToString();
        }
        #endregion
	}
}
