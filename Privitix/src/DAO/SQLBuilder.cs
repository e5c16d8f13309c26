using System;
using System.Globalization;
using System.Text;

namespace Privitix.DAO {

    /// <summary>
    /// Utility class to generate an update SQL query from data
    /// extracted from an object using reflection.
    /// </summary>
    public class SQLBuilder {

        /// <summary>
        /// Generates an SQL UPDATE query
        /// </summary>
        /// <param name="strTableName">The name of the table/memory</param>
        /// <param name="iPrimaryValue">The integer to search in column</param>
        /// <param name="strPrimaryName">The name of the search column</param>
        /// <param name="dicModified">The accumulated new data</param>
        /// <returns>A query string to update the specified table.</returns>
        public static string BuildUPDATE(string strTableName, long iPrimaryValue,
            string strPrimaryName, System.Collections.Generic.Dictionary<string, object> dicModified) {

            // Table and column names are appended as given; only the values are quoted or
            // formatted. E.g. table T, key ID=7 and {A: null, B: 3} give "UPDATE T SET A=NULL,B=3
            // WHERE ID=7;".
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE ");
            sb.Append(strTableName);
            sb.Append(" SET ");

            bool bFirst = true;
            // The SET list comes only from dicModified, so at least one column is required.
            foreach (string strColumn in dicModified.Keys) {
                if (bFirst == false) sb.Append(",");
                sb.Append(strColumn);
                sb.Append("=");
                object value = dicModified[strColumn];
                // Both null and DBNull are written as SQL NULL.
                if (value == null || value.GetType() == typeof(DBNull)) {
                    sb.Append("NULL");
                } else if (value.GetType() == typeof(string)) {
                    sb.Append("'");
                    sb.Append(DAOBase.EscapeString(value.ToString()));
                    sb.Append("'");
                } else if (value.GetType() == typeof(DateTime)) {
                    sb.Append(DAOBase.BuildDateTimeString((DateTime)value));
                } else if (value.GetType() == typeof(int)) {
                    sb.Append(value.ToString());
                } else if (value.GetType() == typeof(double)) {
                    // The invariant culture keeps the decimal point as '.', e.g. 1.5 rather than
                    // "1,5".
                    sb.Append(((double)value).ToString(CultureInfo.InvariantCulture));
                } else {
                    throw new InvalidOperationException(
                        string.Format("Unknown datatype {0}", value.GetType()));
                }
                bFirst = false;
            }

            sb.Append(" WHERE ");
            sb.Append(strPrimaryName);
            sb.Append("=");
            sb.Append(iPrimaryValue);
            sb.Append(";");

            return sb.ToString();
        }
    }
}
