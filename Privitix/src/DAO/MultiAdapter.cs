/*
 * Keeps one ODBC adapter per registered table on a shared connection, so several tables of a
 * DataSet can be loaded and saved together. AddTable builds each adapter from a whole-table SELECT
 * and copies that table's schema into the DataSet. Update derives insert, update and delete
 * commands for every registered adapter and writes changes back. Fill loads one registered table
 * using the query stored by SetSelectCommand. A table must be added before Fill is called for it.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;


/*
    Simple class to deal with multiple tables and multiple adaptors.
    
*/

namespace Privitix.DAO
{
	public class MultiAdapter {
		
		private OdbcConnection m_odbcConn;
		
		private ArrayList m_commArrSelectCommands = null;
		private NameValueCollection m_selectCommandsMapping = null;
		private ListDictionary m_adapterTableMapping = null;
		private object m_syncRoot = new object();
		private AutoResetEvent reset = null;

		public MultiAdapter(OdbcConnection conn) {

			reset = new AutoResetEvent(false);
			m_odbcConn = conn;
			m_commArrSelectCommands = new ArrayList();
			m_selectCommandsMapping = new NameValueCollection();
			m_adapterTableMapping = new ListDictionary();
		}
		
		public void AddTable(string strTableName, DataSet dataSet) {
			OdbcDataAdapter myOdbcAdapter = new OdbcDataAdapter();
			// "Table" is the default name an adapter gives its first result set, so this mapping
			// sends results into the DataTable named after the table.
			myOdbcAdapter.TableMappings.Add("Table", strTableName);
			myOdbcAdapter.SelectCommand = new OdbcCommand(String.Format("SELECT * FROM {0}", strTableName));
			myOdbcAdapter.SelectCommand.Connection = m_odbcConn;
			// Creates the DataTable, its columns and key under the mapped name without loading
			// rows.
			myOdbcAdapter.FillSchema(dataSet, SchemaType.Mapped);
			m_adapterTableMapping.Add(strTableName, myOdbcAdapter);
		}
		
		public void SetSelectCommand(OdbcCommand selectCommand, string strTableName) {
			// Set replaces any earlier entry, and only the command text is kept.
			m_selectCommandsMapping.Set(strTableName, selectCommand.CommandText);
		}

		public void Update(DataSet dataSet) {
			foreach(OdbcDataAdapter myOdbcAdapter in m_adapterTableMapping.Values) {
				OdbcCommandBuilder builder = new OdbcCommandBuilder(myOdbcAdapter);
				myOdbcAdapter.UpdateCommand = builder.GetUpdateCommand();
				myOdbcAdapter.UpdateCommand.Connection = m_odbcConn;
				myOdbcAdapter.DeleteCommand = builder.GetDeleteCommand();
				myOdbcAdapter.DeleteCommand.Connection = m_odbcConn;
				myOdbcAdapter.InsertCommand = builder.GetInsertCommand();
				myOdbcAdapter.InsertCommand.Connection = m_odbcConn;
				// The handler is detached after Update, so repeated calls do not stack duplicate
				// handlers.
				myOdbcAdapter.RowUpdated += new OdbcRowUpdatedEventHandler(m_odbcAdapter_RowUpdated);
				myOdbcAdapter.Update(dataSet);
				myOdbcAdapter.RowUpdated -= new OdbcRowUpdatedEventHandler(m_odbcAdapter_RowUpdated);
			}
		}

		private void m_odbcAdapter_RowUpdated(object sender, OdbcRowUpdatedEventArgs e) {
			if (e.StatementType == StatementType.Insert) {
				OdbcCommand com = new OdbcCommand("SELECT LAST_INSERT_ID()", m_odbcConn);
				object autoID = com.ExecuteScalar();
				// Converts the scalar to long whatever numeric type the provider boxed it as.
				long idVal = Convert.ToInt64(autoID);
				// For example, a new key of 42 is written into the row's first column.
				if (idVal > 0) {
					e.Row[0] = autoID;
					e.Status = UpdateStatus.SkipCurrentRow;
				}
			} 
			// Marks the row unchanged, so its changes are not sent again.
			e.Row.AcceptChanges();
		}

        public void Fill(DataSet dataSet, string strTableName)
        {
            OdbcDataAdapter myAdapter = null;
            // Matches names exactly and case-sensitively.
            foreach (String strTableName1 in m_adapterTableMapping.Keys)
            {
                if (strTableName1 == strTableName)
                {
                    myAdapter = new OdbcDataAdapter();
                    break;
                }
            }
            myAdapter.SelectCommand = new OdbcCommand(m_selectCommandsMapping[strTableName]);
            myAdapter.SelectCommand.Connection = m_odbcConn;
            
            m_odbcConn.Open();
            try
            {
                myAdapter.Fill(dataSet.Tables[strTableName]);
            }
            finally
            {
                m_odbcConn.Close();
            }
        }
	}

}
