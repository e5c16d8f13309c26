using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Runs one SELECT with ? placeholders and returns its first value or its rows as
    /// column-name dictionaries (DBNull as null).
    /// </summary>
    internal class ParameterizedReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Holds the SQL of the call in progress, so one instance runs one statement at a time.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// First column of the first row. Null both when there is no row and when the value is
        /// DBNull.
        /// </summary>
        public object Scalar(string strSQL, params object[] arrValues)
        {
            m_strSQL = strSQL;
            object oResult = null;
            foreach (IDataReader reader in Execute(arrValues))
            {
                oResult = reader.IsDBNull(0) ? null : reader.GetValue(0);
                break;
            }
            return oResult;
        }

        public List<Dictionary<string, object>> Rows(string strSQL, params object[] arrValues)
        {
            m_strSQL = strSQL;
            List<Dictionary<string, object>> lstRows = new List<Dictionary<string, object>>();
            foreach (IDataReader reader in Execute(arrValues))
            {
                // Keys are case-insensitive. When a column name repeats, the first column with
                // that name is kept.
                Dictionary<string, object> diRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string strName = reader.GetName(i);
                    if (!diRow.ContainsKey(strName))
                        diRow[strName] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                lstRows.Add(diRow);
            }
            return lstRows;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
