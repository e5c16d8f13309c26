using System;
using System.Data.Common;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Net.DAO
{
    /// <summary>
    /// Loads protocols, based on the database table protocol
    /// </summary>
    public abstract class ProtocolDAOSQL : DAOItem
    {
        #region Protected

        /// <summary>
        /// Protocol rows are keyed by a string protocol_id, so the integer ID members throw.
        /// </summary>
        private const string m_strTableName = "protocol";
        #endregion

        #region Public

        public ProtocolDAOSQL() : base("protocol")
        {
        }

        /// <summary>
        /// Not supported, protocols have a string ID
        /// </summary>
        public override void LoadByID(int iID)
        {
            throw new NotImplementedException("track_category has a VARCHAR(16) ID");
        }
        /// <summary>
        /// Loads a protocol by the protocol_id
        /// </summary>
        public virtual void LoadByID(string strID)
        {
            // The ID is escaped because it is embedded in a quoted SQL literal.
            string strSql = "SELECT * FROM protocol WHERE protocol_id = '" + DAOBase.EscapeString(strID) + "'";

            Fill(strSql, m_strTableName);

            if (IsBaseEmpty)
            {
                throw new ProtocolNotFoundException("Protocol not found for ID = " + strID);
            }
        }

        /// <summary>
        /// Override to throw an NotImplementedException
        /// </summary>
        public override int ID
        {
            get
            {
                throw new NotImplementedException("Protocol has a string ID, and not integer. Use this.StringID instead");
            }
        }


        public virtual string StringID
        {
            get { return GetString("protocol_id"); }
            set { SetString("protocol_id", value); }
        }

        public virtual string Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public virtual string Description
        {
            get { return GetString("description"); }
            set { SetString("description", value); }
        }

        public virtual string AdapterBoType
        {
            get { return GetString("adapter_bo_type"); }
            set { SetString("adapter_bo_type", value); }
        }

        /// <summary>
        /// Empty override, so the base handling after an insert does not run for protocols.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
        }

        /// <summary>
        /// Deletes every protocol whose ID is not in the list. "WelmeRel" is appended to the
        /// caller's list first, so that row is always kept.
        /// </summary>
        public void DeleteDisabledProtocols(List<string> lstProtocols)
        {
            lstProtocols.Add("WelmeRel");

            string strProtocols = BuildWhereInSQLString(lstProtocols);
            string strSql = "DELETE FROM protocol WHERE protocol_id NOT IN " + strProtocols;
            ExecuteNonQuery(strSql);
        }
        #endregion
    }
}
