using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Odbc;

namespace Privitix.DAO
{
    public class MSSQLConnector : DAOConnector
    {
        #region Instance Mmber Variables
        private SqlRowUpdatingEventHandler m_evUpdating = null;
        private SqlRowUpdatedEventHandler m_evUpdated = null;
        #endregion

        public MSSQLConnector(string strConn)
            : base(null)
        {
            // The base gets null and the connection string is set only after it has been
            // rewritten.
            SetConnectionString(m_AnalyzeConnectionString(strConn));
        }

        #region DAOConnector Implementation

        protected override DbConnection CreateConnection()
        {
            return new SqlConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlDataAdapter();
        }

        public override DbCommand CreateCommand()
        {
            SqlCommand   command = new SqlCommand();
            // Every command takes the global timeout from DAOFactory.
            command.CommandTimeout = DAOFactory.CommandTimeout;
            return command;
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new SqlCommandBuilder();
        }

        public override string SelectLastInsertedID()
        {
            // @@IDENTITY returns the last identity value in the session, which can come from a
            // trigger's insert.
            return "SELECT @@IDENTITY";
        }

        public override bool SupportsMars
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsUpdateBatch
        {
            get
            {
                return true;
            }
        }
        public override void AddUpdatingEvent(DbDataAdapter adapter, RowUpdatingEventHandler funcUpdating)
        {
            // Only one handler can be attached at a time; a second Add without a Remove clears the
            // stored handler and throws.
            if (m_evUpdating != null)
            {
                m_evUpdating = null;
                throw new InvalidOperationException("RemoveUpdatingEvent() not called"); 
            }
            m_evUpdating = new SqlRowUpdatingEventHandler(funcUpdating);
            ((SqlDataAdapter)adapter).RowUpdating += m_evUpdating;
        }
        public override void AddUpdatedEvent(DbDataAdapter adapter, RowUpdatedEventHandler funcUpdated)
        {
            if (m_evUpdated != null)
            {
                m_evUpdated = null;
                throw new InvalidOperationException("RemoveUpdatedEvent() not called");
            }
            m_evUpdated = new SqlRowUpdatedEventHandler(funcUpdated);
            ((SqlDataAdapter)adapter).RowUpdated += m_evUpdated;
        }

        public override void RemoveUpdatingEvent(DbDataAdapter adapter, RowUpdatingEventHandler funcUpdating)
        {
            // The stored wrapper is what gets detached, because a new wrapper built from
            // funcUpdating would not match the one attached.
            if (m_evUpdating != null)
            {
                ((SqlDataAdapter)adapter).RowUpdating -= m_evUpdating;
            }
            // Discard unused implicit delegate object
            m_evUpdating = null;
        }
        public override void RemoveUpdatedEvent(DbDataAdapter adapter, RowUpdatedEventHandler funcUpdated)
        {
            if (m_evUpdated != null)
            {
                ((SqlDataAdapter)adapter).RowUpdated -= m_evUpdated;
            }
            // Discard unused implicit delegate object
            m_evUpdated = null;
        }
        #endregion

        /// <summary>
        /// Takes the ODBC connection string and turns it into a SQL Server connection string
        /// </summary>
        private string m_AnalyzeConnectionString(string strConn)
        {
            string returnString = strConn;

            //Check if the string contains "DSN=", if so, it is an ODBC connection string
            //and we need to conver it to a SQL Server connection string.
            if (!(strConn.IndexOf("dsn=", System.StringComparison.OrdinalIgnoreCase) < 0))
            {
                OdbcConnection connOdbc = new OdbcConnection();
                connOdbc.ConnectionString = strConn;
                //This may look silly but it's important
                //By opening the ODBC connection we will get access to detailed information
                connOdbc.Open();
                try
                {
                    {
                        string user = "";
                        string password = "";
                        string[] temp1 = strConn.Split(';');
                        foreach (string temp in temp1)
                        {
                            // Only the first '=' separates key and value, and a UID
                            // or PWD part with no '=' throws and is reported as an invalid string.
                            string[] temp2 = temp.Split(new char[] { '=' }, 2);
                            if (string.Compare(temp2[0], "UID", true) == 0)
                            {
                                user = temp2[1];
                            }
                            if (string.Compare(temp2[0], "PWD", true) == 0)
                            {
                                password = temp2[1];
                            }
                        }

                        // Only server, database and credentials are kept; every other ODBC option
                        // is dropped.
                        returnString = "Server=" + connOdbc.DataSource + ";Database=" + connOdbc.Database + ";UID=" + user + ";PWD=" + password + ";MultipleActiveResultSets=true;Connection Timeout=60;Pooling=false";
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Invalid connection string", ex);
                }
                finally
                {
                    connOdbc.Close();
                }
            }
            // Each default is appended only when its keyword is absent, so settings the caller
            // gave explicitly are kept.
            if (returnString.IndexOf("MultipleActiveResultSets", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                returnString += ";MultipleActiveResultSets=true";
            }

            if (returnString.IndexOf("Connection Timeout", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                returnString += ";Connection Timeout=60";
            }

            if (returnString.IndexOf("Pooling", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                returnString += ";Pooling=false";
            }

            return returnString;
        }

        protected override bool CheckReconnect(Exception ex)
        {
            SqlException x = ex as SqlException;
            if (x != null)
            {
                // Error 3988 makes this connector dispose itself before the base decides whether
                // to reconnect.
                if (x.Number == 3988)
                {
                    this.Dispose();
                }
            }
            return base.CheckReconnect(ex);
        }

        /// <summary>
        /// Get the ErrorCode from the SqlException - this is done as an Exception is passed, so
        /// that this method can be used from within an ErrorHandler as well.
        /// Used by Database-methods to add User Error messages for popular errors / connection problems.
        /// </summary>
        /// <param name="exception">Exception resulting from a SQL Exception</param>
        /// <returns>Error Code in the exception if SQL Error, else -1</returns>
        public override int GetErrorCode(Exception exception)
        {
            int error = -1;
            SqlException sqlException = exception as SqlException;
            if (sqlException != null)
            {
                // Only the Number of the SqlException is returned, so several errors collapse into
                // one code.
                error = sqlException.Number;
            }
            return error;
        }
    }
}
