using System;
using System.Data;
using System.Data.Common;
using NLog;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Runs the SQL of a report query and returns its result (with the result's columns even when
    /// no row matches), on the connection and transaction of the current thread.
    /// </summary>
    public class QueryExecDAO
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public DataSet Execute(string strTableName, string strSQL)
        {
            DataSet ds = new DataSet();
            // The table is added before loading, so an empty result still carries its columns from
            // the reader.
            DataTable dt = new DataTable(strTableName);
            ds.Tables.Add(dt);

            DAOConnector conn = DAOFactory.ResolveConnection();
            try
            {
                using (DbCommand dbCmd = conn.CreateCommand())
                {
                    dbCmd.CommandText = strSQL;
                    dbCmd.Connection = conn.Connection;
                    // Uses the thread's transaction when there is one. The query then sees that
                    // transaction's uncommitted rows.
                    Transaction trans = Transaction.GetThreadTransaction();
                    if (trans != null && trans.NativeTransaction != null)
                        dbCmd.Transaction = trans.NativeTransaction;

                    try
                    {
                        using (IDataReader reader = dbCmd.ExecuteReader())
                        {
                            dt.Load(reader);
                        }
                    }
                    catch (Exception e)
                    {
                        // The full SQL goes only to the log; the exception carries the table name,
                        // the database message and the original exception.
                        m_nlog.Error("Report query failed: {0}", strSQL);
                        throw new ReportingException("Report query " + strTableName + " failed: " + e.Message, e);
                    }
                }
            }
            finally
            {
                // The connection is released on success and on failure alike.
                DAOFactory.ReleaseConnection(conn);
            }
            return ds;
        }
    }
}
