/*
 * Provides the ODBC flavour of the connector. It creates ODBC connections, adapters and command
 * builders, and it creates commands that use the factory-wide timeout. It also wires row update
 * events onto an OdbcDataAdapter and reads error codes from ODBC exceptions. Subclasses such as
 * the MySQL connector add the database-specific query and retry rules.
 */
using System;
using System.Data.Odbc;
using System.Data.Common;

namespace Privitix.DAO
{
    public abstract class OdbcConnector : DAOConnector
    {
        #region Instance member variables
        /// <summary>
        /// Each field holds the wrapper delegate made by the matching Add method, so the Remove
        /// method can unsubscribe that same instance; at most one of each is tracked at a time.
        /// </summary>
        private OdbcRowUpdatingEventHandler m_lastUpdating = null;
        private OdbcRowUpdatedEventHandler m_lastUpdated = null;
        #endregion

        public OdbcConnector(string strConn)
            : base(strConn)
        {
        }

        #region DAOConnector Implementation

        public override void AddUpdatingEvent(DbDataAdapter adapter, RowUpdatingEventHandler funcUpdating)
        {
            // A second Add without a Remove clears the stored wrapper and throws. The earlier
            // wrapper stays subscribed on its adapter, and the next Add succeeds.
            if (m_lastUpdating != null)
            {
                m_lastUpdating = null;
                throw new InvalidOperationException("RemoveUpdatingEvent() not called");
            } 
            // The adapter's event needs the ODBC-specific delegate type, so the generic handler is
            // wrapped. The cast below throws InvalidCastException for a non-ODBC adapter.
            m_lastUpdating = new OdbcRowUpdatingEventHandler(funcUpdating);
            ((OdbcDataAdapter)adapter).RowUpdating += m_lastUpdating;
        }

        public override void AddUpdatedEvent(DbDataAdapter adapter, RowUpdatedEventHandler funcUpdated)
        {
            if (m_lastUpdated != null)
            {
                m_lastUpdated = null;
                throw new InvalidOperationException("RemoveUpdatedEvent() not called");
            }
            m_lastUpdated = new OdbcRowUpdatedEventHandler(funcUpdated);
            ((OdbcDataAdapter)adapter).RowUpdated += m_lastUpdated;
        }

        /// <summary>
        /// Unsubscribes the stored wrapper, not the handler passed in, which is unused. The field
        /// is cleared either way, so a later Add is allowed.
        /// </summary>
        public override void RemoveUpdatingEvent(DbDataAdapter adapter, RowUpdatingEventHandler funcUpdating)
        {
            if (m_lastUpdating != null)
            {
                ((OdbcDataAdapter)adapter).RowUpdating -= m_lastUpdating;
            }
            m_lastUpdating = null;
        }

        public override void RemoveUpdatedEvent(DbDataAdapter adapter, RowUpdatedEventHandler funcUpdated)
        {
            if (m_lastUpdated != null)
            {
                ((OdbcDataAdapter)adapter).RowUpdated -= m_lastUpdated;
            }
            m_lastUpdated = null;
        }

        protected override DbConnection CreateConnection()
        {
            return new OdbcConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new OdbcDataAdapter();
        }

        public override DbCommand CreateCommand()
        {
            OdbcCommand command = new OdbcCommand();
            command.CommandTimeout = DAOFactory.CommandTimeout;
            return command;
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new OdbcCommandBuilder();
        }


        /// <summary>
        /// Get the ErrorCode from the OdbcException - this is done as an Exception is passed, so
        /// that this method can be used from within an ErrorHandler as well.
        /// Used by Database-methods to add User Error messages for popular errors / connection problems.
        /// </summary>
        /// <param name="exception">Exception resulting from a SQL Exception</param>
        /// <returns>Error Code in the exception if SQL Error, else -1</returns>
        public override int GetErrorCode(Exception exception)
        {
            int error = -1;
            OdbcException sqlException = exception as OdbcException;
            // Only the first error in the collection is read; a non-ODBC exception or an empty
            // error list gives -1.
            if( sqlException != null && sqlException.Errors.Count > 0)
            {
                OdbcError odbcError = sqlException.Errors[0];
                error = odbcError.NativeError;
            }
            return error;
        }

        #endregion
    }
}
