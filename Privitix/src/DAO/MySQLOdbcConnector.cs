/*
 * Adapts the ODBC connector to MySQL by supplying its last-insert-id query, reporting support for
 * multiple active result sets, and deciding from ODBC native error codes whether a failed
 * operation may be retried.
 */
using System;
using System.Data.Odbc;
using NLog;

namespace Privitix.DAO
{
    public class MySQLOdbcConnector : OdbcConnector
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public MySQLOdbcConnector(string strConn) : base(strConn)
        {}

        public override string SelectLastInsertedID()
        {
            return "SELECT LAST_INSERT_ID()";
        }
        
        public override bool SupportsMars
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Logs each native error and stops at the first listed code; only 2006 also resets the
        /// connection. Any other exception, or one with no listed code, returns false without
        /// consulting the base class.
        /// </summary>
        protected override bool CheckReconnect(Exception ex)
        {
            bool ret = false;
            OdbcException x = ex as OdbcException;
            if (x != null)
            {
                foreach (OdbcError error in x.Errors)
                {
                    m_nlog.Error("OdbcNativeError = {0}", error.NativeError);
                    switch (error.NativeError)
                    {
                        case 2006: /* MySQL server has gone away */
                            this.ResetConnection();
                            ret = true;
                            break;
                        case 2013: /* Lost connection to MySQL server */
                        case 1146: /* Table '%s.%s' doesn't exist */
                            ret = true;
                            break;
                    }

                    if (ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
