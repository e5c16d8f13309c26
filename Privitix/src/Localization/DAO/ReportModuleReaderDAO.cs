using System;
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.Localization.DAO {
	
	/// <summary>
	/// Data Access Object taking care of reading from the datebase.
	/// </summary>
	public class ReportModuleReaderMySQLDAO : ReportModuleReaderDAO {
	}
	/// <summary>
	/// Data Access Object taking care of reading from the datebase.
	/// </summary>
	public class ReportModuleReaderMSSQLDAO : ReportModuleReaderDAO {
	}

	/// <summary>
	/// Data Access Object taking care of reading report definitions from the datebase.
	/// </summary>
	public abstract class ReportModuleReaderDAO : DAOReaderBase {
		private const string reportTable = "reportv3_report";
		private const string reportDefinitionTable = "reportv3_report_definition";
		/// <summary>
		/// Set by GetReportDefinitionByApplication and returned by GetSqlCommand.
		/// </summary>
		private string m_strSqlCommand = null;

		/// <summary>
		/// Construct this DAO.
		/// </summary>
		protected ReportModuleReaderDAO() {
		}

		/// <summary>
		/// Get a list of unique reportnames given an applicationid
		/// </summary>
		/// <param name="iAppID">Uniquely identifying the application.</param>
		/// <returns>List of unique report names</returns>
		public IEnumerable<string> GetReportDefinitionByApplication(int iAppID) {
			// SQL string
			m_strSqlCommand = "SELECT distinct rd.name FROM " + reportDefinitionTable + @" rd join " + reportTable + @" rr 
ON rd.report_definition_id = rr.report_definition_id WHERE application_id = " + iAppID + " ORDER by name";
			// The query runs when enumeration begins, not at the call. DISTINCT gives each name
			// once, even when several reports join to the same definition.
			foreach (IDataReader dr in Execute()) {
				yield return GetString(dr,"name");
			}
		}


		#region IDAOReader members

		/// <summary>
		/// Return the SQL command for this object.
		/// </summary>
		/// <returns>SQL command.</returns> 
		protected override string GetSqlCommand() {
			return m_strSqlCommand;
		}

		#endregion
	}
}
