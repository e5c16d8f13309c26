/*
 * Reads and writes listener_conn_test rows, each holding one listener's last connection-test time
 * and success flag. Every method first fills the DAO's base table with its own query, so the
 * methods share that loaded data and the most recent Fill is what later accessors see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.Net.DAO
{
	public class ListenerConnTestDAOSQL : DAOBase
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public ListenerConnTestDAOSQL() : base("listener_conn_test")
		{
		}

		public void UpdateListenerConnectionTest(ListenerConnectionTestBag test)
		{
			// IDs of zero or below are rejected before any query runs.
			if(test.ListenerID <= 0) { throw new ArgumentException("ListenerID not set"); }

			Fill("SELECT * FROM listener_conn_test WHERE listener_id = " + test.ListenerID);
			SetInteger("listener_id", test.ListenerID);
			SetUtcDateTime("last_conn_test_date", test.TestDate);
			SetBool("conn_test_success", test.TestSuccess);
			Update();
		}

		/// <summary>
		/// Gets the entry for the specified listener id.
		/// </summary>
		/// <returns>Null if no entry exists for the the specified listener id.</returns>
		public ListenerConnectionTestBag GetByListenerID(int iListenerID)
		{
			ListenerConnectionTestBag lct = null;
			Fill("SELECT * FROM listener_conn_test WHERE listener_id = " + iListenerID);
			// Returns null when no row matches and also when more than one row matches.
			if(BaseTable.Rows.Count == 1) { lct = m_DataRowToBag(BaseTable.Rows[0]); }
			return lct;
		}

		/// <summary>
		/// This is an iterator, so the query runs only when enumeration starts, not when GetAll is
		/// called.
		/// </summary>
		public IEnumerable<ListenerConnectionTestBag> GetAll()
		{
			Fill("SELECT * FROM listener_conn_test");
			foreach (DataRow row in BaseTable.Rows)
			{
				yield return m_DataRowToBag(row);
			}
		}


		/// <summary>
		/// Column values are passed in constructor order: test ID, listener ID, test date, success.
		/// </summary>
		private ListenerConnectionTestBag m_DataRowToBag(DataRow row)
		{
			ListenerConnectionTestBag lct = new ListenerConnectionTestBag(
				GetInteger("listener_conn_test_id", row),
				GetInteger("listener_id", row),
				GetUtcDateTime("last_conn_test_date", row),
				GetBool("conn_test_success", row));
			return lct;
		}
	}
}
