/*
 * Reads every row of the group_rights table into the DataSet held by the base DAOList. The
 * constructor registers that table name with the base and keeps a reference to it, and subclasses
 * supply the item type.
 */
using System;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public abstract class GroupRightsCollectionDAOSQL : DAOList
    {
        private const string m_strGroupRightsTableName = "group_rights";
        
        private System.Data.DataTable m_resultTable = null;

        
        public GroupRightsCollectionDAOSQL() : base(m_strGroupRightsTableName)
        {

            m_resultTable = DataSet.Tables[m_strGroupRightsTableName];
        }



        /// <summary>
        /// Loads all grouprights
        /// </summary>
        public void LoadAll()
        {
            String strSQL = "SELECT * FROM " + m_strGroupRightsTableName;
            // There is no WHERE clause, so every group right is read at once.
            Fill(strSQL, m_strGroupRightsTableName);
        }

    }
}
