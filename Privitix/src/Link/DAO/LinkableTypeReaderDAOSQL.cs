using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using NLog;

namespace Privitix.Link.DAO
{
    /// <summary>
    /// Reads the registered linkable types from link_type.
    /// </summary>
    internal class LinkableTypeReaderDAOSQL : DAOReaderBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by GetAll and read by GetSqlCommand, so one instance must not run two GetAll calls
        /// at once.
        /// </summary>
        private string m_strSQL = null;

        internal LinkableTypeReaderDAOSQL()
        {
        }

        /// <summary>
        /// A type whose assembly or class cannot be loaded any more is logged and left out.
        /// </summary>
        internal List<LinkableType> GetAll(bool bIncludeDeleted)
        {
            // Built from fixed text only. It has to be set before Execute, which asks
            // GetSqlCommand for it.
            m_strSQL = "SELECT * FROM link_type" + (bIncludeDeleted ? "" : " WHERE deleted = 0") + " ORDER BY link_type_id";

            List<LinkableType> lstTypes = new List<LinkableType>();
            foreach (IDataReader reader in Execute())
            {
                // These reads are outside the try: their failures propagate. Only a failing
                // LinkableType constructor skips just its row.
                int iID = GetInteger("link_type_id");
                string strTypeName = GetString("type_name");
                string strAssemblyName = GetString("assembly_name");
                try
                {
                    lstTypes.Add(new LinkableType(iID, strTypeName, strAssemblyName, GetBool("deleted")));
                }
                catch (Exception e)
                {
                    // The row is left out, so the list can hold fewer types than the table.
                    m_nlog.ErrorException(String.Format("Could not load linkable type {0} from assembly {1}", strTypeName, strAssemblyName), e);
                }
            }
            return lstTypes;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
