using System;
using System.Collections.Generic;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// Writes processed report data (reportv3_data_store): added rows are stored by Update, and
	/// rows of a provider are removed by period.
	/// </summary>
	public class ReportDataStoreWriter
	{
		/// <summary>
		/// A row waiting for Update; ID is set once it is stored.
		/// </summary>
		public class Record
		{
			public long ID { get; internal set; }
			public int ProviderID { get; internal set; }
			public int ApplicationID { get; internal set; }
			public DateTime Start { get; internal set; }
			public DateTime End { get; internal set; }
			public bool TrueBreak { get; internal set; }
			public Privitix.Geo.Position StartPosition { get; internal set; }
			public Privitix.Geo.Position EndPosition { get; internal set; }
			public Dictionary<DbColumn, object> Values { get; internal set; }
		}

		private readonly List<Record> m_lstPending = new List<Record>();

		private static ReportDataStoreWriterDAOSQL DAO
		{
			get { return ReportingDAOFactory.GetDAOFactory().GetReportDataStoreWriterDAO(); }
		}

		public Record AddRecord(int iProviderID, int iApplicationID, DateTime dtStart, DateTime dtEnd, bool bTrueBreak,
			Privitix.Geo.Position startPosition, Privitix.Geo.Position endPosition, Dictionary<DbColumn, object> values)
		{
			Record record = new Record()
			{
				ProviderID = iProviderID,
				ApplicationID = iApplicationID,
				Start = dtStart,
				End = dtEnd,
				TrueBreak = bTrueBreak,
				StartPosition = startPosition,
				EndPosition = endPosition,
				Values = values ?? new Dictionary<DbColumn, object>()
			};
			m_lstPending.Add(record);
			return record;
		}

		/// <summary>
		/// Stores the added rows.
		/// </summary>
		public virtual void Update()
		{
			if (m_lstPending.Count == 0)
				return;
			ReportDataStoreWriterDAOSQL dao = DAO;
			foreach (Record record in m_lstPending)
			{
				record.ID = dao.Insert(record);
			}
			m_lstPending.Clear();
		}

		/// <summary>
		/// Removes the rows of a provider in an application that start in the period.
		/// </summary>
		public virtual void Clear(int iReportDataProviderID, int iApplicationID, DateTime dtFrom, DateTime dtTo)
		{
			DAO.Clear(iReportDataProviderID, iApplicationID, dtFrom, dtTo, null);
		}

		/// <summary>
		/// As Clear, limited to rows whose key slots hold the given values (slot column name to
		/// value).
		/// </summary>
		public virtual void Clear(int iReportDataProviderID, int iApplicationID, DateTime dtFrom, DateTime dtTo, Dictionary<string, object> diDataKeys)
		{
			DAO.Clear(iReportDataProviderID, iApplicationID, dtFrom, dtTo, diDataKeys);
		}

		/// <summary>
		/// Removes the rows of a provider in every application that start in the period.
		/// </summary>
		public virtual void Clear(int iReportDataProviderID, DateTime dtFrom, DateTime dtTo)
		{
			DAO.Clear(iReportDataProviderID, 0, dtFrom, dtTo, null);
		}

		public virtual void DeleteRecord(long lID)
		{
			if (lID > 0)
				DAO.Delete(lID);
		}

		/// <summary>
		/// Sets slot values of stored rows (row ID to slot to value).
		/// </summary>
		public void UpdateRecords(Dictionary<long, Dictionary<DbColumn, string>> diData)
		{
			ReportDataStoreWriterDAOSQL dao = DAO;
			foreach (KeyValuePair<long, Dictionary<DbColumn, string>> row in diData)
			{
				foreach (KeyValuePair<DbColumn, string> slot in row.Value)
				{
					dao.UpdateSlot(row.Key, slot.Key, slot.Value);
				}
			}
		}

		/// <summary>
		/// Removes at most iMaxRows rows of a provider in an application that ended before the date;
		/// returns how many were removed (call again while it returns iMaxRows).
		/// </summary>
		public static int RemoveDataByPeriod(int iApplicationID, int iProviderID, DateTime dtBefore, int iMaxRows)
		{
			return DAO.RemoveBefore(iApplicationID, iProviderID, dtBefore, iMaxRows);
		}
	}
}
