/*
 * Stores XML-serialized State objects per provider, application, key hash and calendar day in
 * reportv3_data_provider_state. LoadByProvider fills the inherited DataSet for a day range and
 * records the provider and application. The row methods then read and change only those loaded
 * rows, and their changes reach the database through the inherited update. The range and batch
 * methods instead run UPDATE statements directly and do not touch loaded rows. process_time marks
 * freshness: it is set to now on save or touch and pushed back to a minimum value to mark a state
 * dirty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Privitix.DAO;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Data.SqlTypes;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.DAO
{
	public abstract class StateManagerDAOSQL : DAOBase
	{
		
		/// <summary>
		/// Set by LoadByProvider. SaveState treats a provider id of 0 or less as not loaded, and
		/// the range SetStateClean and SetStateDirty filter on these stored ids.
		/// </summary>
		private int m_iReportDataProviderID;
		private int m_iApplicationID;
		private string m_strKey;
		private DateTime m_dtFirstCheckpoint;
		private DateTime m_dtLastCheckpoint;
		/// <summary>
		/// SQL expression that cuts state_checkpoint to its date: DATE() on MySQL, DATEADD/DATEDIFF
		/// day arithmetic otherwise.
		/// </summary>
		private string m_DatePart;

		/// <summary>
		/// The key counts down from -1, so rows added by SaveState have negative ids until they are
		/// saved.
		/// </summary>
		public StateManagerDAOSQL()
			: base("reportv3_data_provider_state")
		{
			DataSet.Tables["reportv3_data_provider_state"].Columns["report_data_provider_state_id"].AutoIncrement = true;
			DataSet.Tables["reportv3_data_provider_state"].Columns["report_data_provider_state_id"].AutoIncrementSeed = -1;
			DataSet.Tables["reportv3_data_provider_state"].Columns["report_data_provider_state_id"].AutoIncrementStep = -1;
			m_DatePart = DAOFactory.DatabaseType == "MySQL" ? "DATE(state_checkpoint) " : "DATEADD(dd, 0, DATEDIFF(dd, 0, state_checkpoint)) ";
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			
		
		}

		/// <summary>
		/// Steps one day at a time from firstCheckpoint while not past lastCheckpoint and collects
		/// each step's date. For midnight values on day 1 through day 3 this lists three dates. If
		/// first is after last, the list is empty and the query falls back to a range condition.
		/// </summary>
		public void LoadByProvider(int iReportDataProviderID, int iApplicationID, DateTime firstCheckpoint, DateTime lastCheckpoint, string strKey)
		{
			string dates = string.Empty;
			for(DateTime item = firstCheckpoint; item <= lastCheckpoint; item = item.AddDays(1))
			{
				dates += BuildDateTimeString(item.Date) + ",";
			}


			// Removes the trailing comma; an empty list has nothing to trim.
			if(dates.Length > 1)
			{
                dates = dates.Substring(0, dates.Length - 1);
			}
				

			// The checkpoint column comes back as a date only through m_DatePart, so GetStateRow
			// can match rows by day.
			string strQuery = "SELECT report_data_provider_state_id, report_data_provider_id, application_id, key_hash, state, "+m_DatePart+" AS state_checkpoint, process_time "
			+ "FROM reportv3_data_provider_state "
			+ "WHERE report_data_provider_id = " + iReportDataProviderID + " "
			+ "AND application_id = " + iApplicationID + " "
			+ (dates.Length > 0 ? "AND state_checkpoint IN ("+dates+") " : "AND state_checkpoint >= " + BuildDateTimeString(firstCheckpoint.Date) + " AND state_checkpoint <= " + BuildDateTimeString(lastCheckpoint.Date) + " ")
			+ "AND key_hash = '" + EscapeString(strKey) + "'";

			// The filter values are recorded only after Fill succeeds, so SaveState still refuses
			// to run if the query threw.
			Fill(strQuery, "reportv3_data_provider_state");
			// State in the datatable
			m_iReportDataProviderID = iReportDataProviderID;
			m_iApplicationID = iApplicationID;
			m_dtFirstCheckpoint = firstCheckpoint.Date;
			m_dtLastCheckpoint = lastCheckpoint.Date;
			m_strKey = strKey;
		}

		public string Key
		{
			get { return m_strKey; }
		}

		public int ProviderID
		{
			get { return m_iReportDataProviderID; }
		}

		public int ApplicationID
		{
			get { return m_iApplicationID; }
		}

		/// <summary>
		/// Changes only a loaded row. If no row matches, nothing is inserted.
		/// </summary>
		public void TouchState(string strKey, DateTime dtCheckpoint)
		{
			DataRow row = GetStateRow(strKey, dtCheckpoint);
			if(row != null)
			{
				SetUtcDateTime(row, "process_time", DateTime.UtcNow);
			}
		}

		/// <summary>
		/// SqlDateTime.MinValue (1753-01-01) is the earliest value SQL Server datetime accepts,
		/// which makes this row the oldest by process_time.
		/// </summary>
		public void SetStateDirty(string strKey, DateTime dtCheckpoint)
		{
			DataRow row = GetStateRow(strKey, dtCheckpoint);
			if(row != null)
			{
				SetUtcDateTime(row, "process_time", SqlDateTime.MinValue.Value);
			}
		}

		/// <summary>
		/// Runs directly against the database and needs no prior load; rows already loaded are not
		/// refreshed. Null or empty keys return 0 without running a query. Otherwise it returns the
		/// affected row count.
		/// </summary>
		public int BatchTouchState(int iProviderID, int iApplicationID, DateTime dtCheckpoint, ICollection<string> keys, DateTime dtProcessTime)
		{
			if(keys == null || keys.Count == 0)
				return 0;
			else
			{
				string strQuery = "UPDATE reportv3_data_provider_state "
								+ "SET process_time = " + BuildDateTimeString(dtProcessTime)
								+ " WHERE report_data_provider_id = " + iProviderID
								+ " AND application_id = " + iApplicationID
								+ " AND state_checkpoint = " + BuildDateTimeString(dtCheckpoint.Date)
								+ " AND key_hash IN " + BuildWhereInSQLString(keys) + ";";

				int count = ExecuteNonQuery(strQuery);

				return count;
			}
		}

		/// <summary>
		/// Updates the loaded row for this key and day, or builds a new row from the ids stored by
		/// LoadByProvider. The checkpoint is stored date-only, so two calls on the same day share
		/// one row. The State is written as unindented XML.
		/// </summary>
		public void SaveState(string strKey, DateTime dtCheckpoint, State oSerializable)
		{
			if(m_iReportDataProviderID <= 0)
				throw new InvalidOperationException("Load must be called before calling SaveState");

			DataRow row = GetStateRow(strKey, dtCheckpoint);
			if(row == null)
			{
				row = DataSet.Tables["reportv3_data_provider_state"].NewRow();
				SetInteger(row, "report_data_provider_id", m_iReportDataProviderID);
				SetInteger(row, "application_id", m_iApplicationID);
				SetString(row, "key_hash", strKey);
				SetUtcDateTime(row, "state_checkpoint", dtCheckpoint.Date);
			}

			StringBuilder sbex = new StringBuilder();
			using(TextWriter txtwrt = new StringWriter(sbex))
			{
				using(XmlTextWriter xmlwrt = new XmlTextWriter(txtwrt))
				{
					xmlwrt.Formatting = Formatting.None;
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(State));
					xmlSerializer.Serialize(xmlwrt, oSerializable);
				}
			}

			SetString(row, "state", sbex.ToString());
			SetUtcDateTime(row, "process_time", DateTime.UtcNow);

			// Only a row from NewRow that has not yet been added is Detached, so existing rows are
			// never added twice.
			if (row.RowState == DataRowState.Detached)
			{
				DataSet.Tables["reportv3_data_provider_state"].Rows.Add(row);
			}
		}

		/// <summary>
		/// Returns a new State when no loaded row matches, so the result is never null. ProcessTime
		/// comes from the row and replaces any serialized value.
		/// </summary>
		public State GetSate(string strKey, DateTime dtCheckpoint)
		{
			State oState = new State();
			DataRow row = GetStateRow(strKey, dtCheckpoint);
			if(row != null)
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(State));
				using(StringReader stringReader = new StringReader(GetString("state", row)))
				{
					oState = (State)xmlSerializer.Deserialize(stringReader);
				}
				oState.ProcessTime = GetUtcDateTime("process_time", row);
			}
			return oState;
		}

		/// <summary>
		/// Marks the states for the given time interval as clean. Note, from parameter is EXCLUSIVE.
		/// </summary>
		public void SetStateClean(string strKey, DateTime fromCheckpoint, DateTime toCheckpoint, DateTime dtProcessTime)
		{
			ExecuteNonQuery("UPDATE reportv3_data_provider_state "
							+ "SET process_time = " + BuildDateTimeString(dtProcessTime)
							+ " WHERE state_checkpoint > " + BuildDateTimeString(fromCheckpoint.Date)
							+ " AND state_checkpoint <= " + BuildDateTimeString(toCheckpoint.Date)
							+ " AND key_hash = '" + EscapeString(strKey) + "'"
							+ " AND process_time < " + BuildDateTimeString(dtProcessTime)
							+ " AND application_id = " + m_iApplicationID
							+ " AND report_data_provider_id = " + m_iReportDataProviderID);
		}

		/// <summary>
		/// Reset the process time into the past for all data with the given key.
		/// </summary>
		public void SetStateDirty(string strKey, DateTime fromCheckpoint, DateTime toCheckpoint, DateTime dtProcessTime)
		{
			ExecuteNonQuery("UPDATE reportv3_data_provider_state "
							+ "SET process_time = " + BuildDateTimeString(dtProcessTime)
							+ " WHERE state_checkpoint > " + BuildDateTimeString(fromCheckpoint.Date)
							+ " AND state_checkpoint <= " + BuildDateTimeString(toCheckpoint.Date)
							+ " AND key_hash = '" + EscapeString(strKey) + "'"
							+ " AND application_id = " + m_iApplicationID
							+ " AND report_data_provider_id = " + m_iReportDataProviderID
							+ " AND process_time > " + BuildDateTimeString(dtProcessTime));
		}

		/// <summary>
		/// Sets process_time to DateTime.MinValue for the inclusive day range. The key filter is
		/// added only for 1 to 9999 keys; with null, empty or 10000 or more keys, every key in the
		/// range is affected.
		/// </summary>
		public void SetState(string[] keys, int iApplicationID, int iProviderID, DateTime dtFrom, DateTime dtTo)
		{
			ExecuteNonQuery("UPDATE reportv3_data_provider_state "
				+ "SET process_time = " + BuildDateTimeString(DateTime.MinValue)
				+ " WHERE state_checkpoint >= " + BuildDateTimeString(dtFrom.Date)
				+ " AND state_checkpoint <= " + BuildDateTimeString(dtTo.Date)
				+ " AND application_id = " + iApplicationID
				+ " AND report_data_provider_id = " + iProviderID 
				+ " " + (keys != null && keys.Length != 0 && keys.Length < 10000 ? "AND key_hash IN " + BuildWhereInSQLString(keys) : ""));
		}
	
		/// <summary>
		/// Marks a loaded row for deletion, and the delete is sent to the database with the next
		/// update.
		/// </summary>
		public void RemoveState(string strKey, DateTime dtCheckpoint)
		{
			DataRow row = GetStateRow(strKey, dtCheckpoint);
			if (row != null)
			{
				row.Delete();
			}
		}

		/// <summary>
		/// The key must match exactly, including case, and the day of the stored checkpoint must
		/// equal dtCheckpoint's day; the time of day is ignored.
		/// </summary>
		private DataRow GetStateRow(string strKey, DateTime dtCheckpoint)
		{
			return FindRow("reportv3_data_provider_state", delegate(DataRow dr)
			{
				return GetString("key_hash", dr) == strKey
					   && GetUtcDateTime("state_checkpoint", dr).Date == dtCheckpoint.Date;
			});
		}

	


	}
}
