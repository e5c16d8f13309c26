using System;
using System.Text;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// One group right, plus a working copy of user_groups rows used when assigning rights and
    /// track visibility to members.
    /// </summary>
    public abstract class GroupRightsDAOSQL : DAOItem
    {
        private const string m_strGroupRightsTableName = "group_rights";
        
        private System.Data.DataRowCollection m_rowUserColl = null;

        public GroupRightsDAOSQL()
            : base(m_strGroupRightsTableName)
        {
            
            m_initTable();
        }

        /// <summary>
        /// Construktorn som fugerar ihop med GroupRightsCollection
        /// </summary>
        /// <param name="dataRow"></param>
        public GroupRightsDAOSQL(DataRow dataRow) : base(m_strGroupRightsTableName)
        {
            // The user_groups table has to exist before the row is imported, because both
            // constructors share this setup.
            m_initTable();
            // Copies the row from the collection's table, so changes here do not reach the
            // collection.
            DataSet.Tables[m_strGroupRightsTableName].ImportRow(dataRow);
        }

        private void m_initTable()
        {
            // Registers user_groups next to group_rights, so member rows can be loaded and changed
            // with the same DataSet.
            AddTable("user_groups");

            m_rowUserColl = DataSet.Tables["user_groups"].Rows;

        }

        /// <summary>
        /// Sätter nuvarande rad till inloggad användares rätter i aktuell grupp
        /// </summary>
        /// <param name="iUserID"></param>
        /// <param name="iGroupID"></param>
        public virtual void LoadByUserAndGroup(int iUserID, int iGroupID)
        {
            // Gives the right the user holds in the group; if there is no membership row or no
            // matching right, this throws rather than staying empty.
            string strSql = "SELECT gr.* FROM " + m_strGroupRightsTableName + " gr " +
                "INNER JOIN user_groups ug ON gr.group_right_id = ug.group_right_id " +
                "WHERE ug.user_id = " + iUserID + " AND ug.group_id = " + iGroupID;
            Fill(strSql, m_strGroupRightsTableName);
            if (IsBaseEmpty)
            {
                throw new GroupRightsNotFoundException("GroupRights not found.");
            }

        }

        public override void LoadByID(int iID)
        {
            string strSql = "SELECT * FROM " + m_strGroupRightsTableName + " WHERE group_right_id = " + iID + ";";
            Fill(strSql, m_strGroupRightsTableName);
            // Every Load method throws GroupRightsNotFoundException when nothing matches, so
            // callers never get an empty item.
            if (IsBaseEmpty)
            {
                throw new GroupRightsNotFoundException("GroupRights not found.");
            }
        }

        public virtual void LoadByName(string strName)
        {
            string strSql = "SELECT * FROM " + m_strGroupRightsTableName + " WHERE group_right_name = '" + EscapeString(strName) + "';";
            Fill(strSql, m_strGroupRightsTableName);
            if (IsBaseEmpty)
            {
                throw new GroupRightsNotFoundException("GroupRights not found.");
            }
        }

        public virtual void LoadByNamespaceAndName(string strNamespace, string strName)
        {
            String strSql = "SELECT * FROM " + m_strGroupRightsTableName + " WHERE group_right_name = '" + EscapeString(strName) + "' AND namespace = '" + EscapeString(strNamespace) + "'";
            Fill(strSql, m_strGroupRightsTableName);

            if (IsBaseEmpty)
            {
                throw new GroupRightsNotFoundException("GroupRights not found.");
            }

        }

        /// <summary>
        ///  will load & clean all users in that group into the DataSet
        /// </summary>
        /// <param name="iGroupID"></param>
        private void m_getUsers(int iGroupID)
        {
            string strSql = "SELECT * FROM user_groups WHERE group_id = " + iGroupID;

            // Rows already loaded for this group that still hold unsaved changes are kept as they are.
            DataTable tblUsers = DataSet.Tables["user_groups"];
            if (tblUsers.GetChanges() != null && tblUsers.Select("group_id = " + iGroupID).Length > 0)
            {
                return;
            }

            // Old rows are cleared first, so earlier loads for another group do not stay mixed
            // into the table.
            DataSet.Tables["user_groups"].Rows.Clear();
            Fill(strSql, "user_groups");
        }

        /// <summary>
        /// Updaterar rättigheterna i Grupp_medlemmar för aktiv användare
        /// </summary>
        /// <param name="iUserID"></param>
        /// <param name="iGroupID"></param>
        public virtual void AddToUserInGroup(int iUserID, int iGroupID)
        {
            m_getUsers(iGroupID);

            // Find works on the table's primary key and expects user and group in that order; it
            // returns null if the user is not in the group, and the next line then throws.
            System.Data.DataRow rowChosenUser = DataSet.Tables["user_groups"].Rows.Find(new object[] { iUserID, iGroupID });
            // Gives the member the right currently loaded in this item, so a Load call has to come
            // first.
            rowChosenUser["group_right_id"] = BaseDataRow["group_right_id"];
        }

        /// <summary>
        /// Updates the privacy of the user_groups for the filled user_id and group_id, will overwrite what is already there
        /// </summary>
        /// <param name="iUserId"></param>
        /// <param name="iGroupId"></param>
        /// <param name="bTrackVisibility"></param>
        public virtual void AddTrackPrivacyToUser(int iUserId, int iGroupId, bool bTrackVisibility)
        {
            m_getUsers(iGroupId);

            System.Data.DataRow rowChosenUser = DataSet.Tables["user_groups"].Rows.Find(new object[] { iUserId, iGroupId });
            // Only changes the DataSet row, and as in AddToUserInGroup, this also fails if the
            // membership row is missing.
            this.SetBool(rowChosenUser, "enable_public_tracks", bTrackVisibility);
        }

        /// <summary>
        /// Name of the groupright
        /// </summary>
        public virtual string Name
        {
            get { return this.GetString("group_right_name"); }
            set { this.SetString("group_right_name", value); }
        }

        /// <summary>
        /// Namespace of the current BaseRow
        /// </summary>
        public virtual string Namespace
        {
            get { return this.GetString("namespace"); }
            set { this.SetString("namespace", value); }
        }

        /// <summary>
        /// Track privacy of the groupright
        /// </summary>
        public virtual bool TrackPrivacy
        {
            get
            { return GetBool("enable_public_tracks"); }
            set
            { this.SetBool("enable_public_tracks", value); }
        }

    }
}
