/*
 * Represents one group row plus, on demand, that group's membership rows from user_groups, held in
 * the same DataSet. The load methods fill the groups table and throw GroupNotFoundException when
 * nothing matches. The membership methods lazily load user_groups through m_loadUserGroups, then
 * add, change or delete rows in memory, keyed by user id and this group's ID. OnLoaded resets the
 * membership flag when the group is reloaded, and OnRowInserted handles inserted membership rows
 * differently from group rows. The MSSQL subclass stores the public flag in a different column
 * from the one used by the base and MySQL classes.
 */
using System;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
	/// <summary>
	/// Adds nothing, so MySQL uses the base class's public column for IsPublic.
	/// </summary>
	public class GroupDAOMySQL : GroupDAOSQL
	{
		public GroupDAOMySQL()
        {
		}
    }

    public class GroupDAOMSSQL : GroupDAOSQL
    {
        public GroupDAOMSSQL()
        {

        }
        /// <summary>
        /// SQL Server keeps this flag in public_flag; the base class uses public.
        /// </summary>
        public override bool IsPublic
        {
            get
            {
                return GetBool("public_flag");
            }
            set
            {
                SetBool("public_flag", value);
            }
        }
    }

	public abstract class GroupDAOSQL : DAOItem
    {
        private const string m_strTableName = "groups";

        /// <summary>
        /// Set once the user_groups table has been added, so AddTable is called at most once per
        /// instance.
        /// </summary>
        private bool m_bUserGroupTableAdded = false;
        /// <summary>
        /// Cleared by OnLoaded whenever the groups table is refilled, so membership is fetched
        /// again for the newly loaded group.
        /// </summary>
        private bool m_bUserGroupLoaded = false;

        protected GroupDAOSQL() : base(m_strTableName) { }

        /// <summary>
        /// Throws GroupNotFoundException when no row has this group_id, so after a normal return
        /// the base row is present.
        /// </summary>
        public override void LoadByID(int iID)
        {
            string strSQL = "SELECT *  FROM groups WHERE group_id = " + iID + ";";
            this.Fill(strSQL, m_strTableName);
            
            if (this.IsBaseEmpty)
                throw new GroupNotFoundException("The Group was not found.");

        }
        [Obsolete("Use LoadByNameAndApplication, group name must only bee unique within an application")]
        public virtual void LoadByName(string strName)
        {
            string strSQL = "SELECT *  FROM groups WHERE group_name = '" + DAOBase.EscapeString(strName) + "'";
            this.Fill(strSQL, m_strTableName);

            if (this.IsBaseEmpty)
                throw new GroupNotFoundException("The Group was not found.");
        }
        public virtual void LoadByNameAndApplication(string strName, int iApplicationID)
        {
            string strSQL = string.Format("SELECT * FROM {0} WHERE group_name = '{1}' AND application_id = {2}", m_strTableName, DAOBase.EscapeString(strName), iApplicationID);
            this.Fill(strSQL, m_strTableName);

            if (this.IsBaseEmpty)
                throw new GroupNotFoundException("The Group was not found.");
        }

        public virtual string Name
        {
            get
            {
                return GetString("group_name");
            }
            set
            {
                SetString("group_name", value);
            }
        }

        public virtual DateTime Created
        {
            get
            {
                return GetUtcDateTime("created");
            }
            set
            {
                SetUtcDateTime("created", value);
            }
        }

        public virtual int ApplicationId
        {
            get
            {
                return GetInteger("application_id");
            }
            set
            {
                SetInteger("application_id", value);
            }
        }

        public virtual bool IsPublic
        {
            get
            {
                return GetBool("public");
            }
            set
            {
                SetBool("public", value);
            }
        }

		public virtual string Description
		{
			get
			{
				return GetString("group_description");
			}
			set
			{
				SetString("group_description", value);
			}
		}

        /// <summary>
        /// Queries through a separate DAO from the factory, so this object's user_groups table is
        /// left untouched. Unsaved AddUser or RemoveUserFromGroup changes are therefore not
        /// reflected; the answer is what the database holds.
        /// </summary>
        public virtual bool IsInGroup(int iUserID)
        {
            string strSQL = "SELECT * FROM user_groups WHERE user_id = " + iUserID + " AND group_id = " + this.ID;
            GroupDAOSQL dao = Privitix.Directory.DAO.DirDAOFactory.GetDAOFactory().GetGroupDAO();
            dao.AddTable("user_groups");
            dao.Fill(strSQL, "user_groups");

            return (dao.DataSet.Tables["user_groups"].Rows.Count > 0);
        }

        /// <summary>
        /// Checks if the the specified User have enabled visibility on public tracks for this group.
        /// </summary>
        public virtual bool GetTrackVisibilityForUser(int iUserId)
        {
            bool result = false;
            m_loadUserGroups();
            // Rows.Find with a two-value key needs user_groups to have a primary key of user_id
            // then group_id; without one, DataRowCollection.Find throws.
            DataRow row = this.DataSet.Tables["user_groups"].Rows.Find(new Object[] { iUserId, this.ID });
            if (row != null) {
                // Reads the flag from the membership row, not the group row; a user with no
                // membership row gets false.
                result = this.GetBool("enable_public_tracks", row);
            }
            return result;
        }
        /// <summary>
        /// Does nothing when the user is already a member, so existing rights stay as they are;
        /// SetGroupRightsToUser is the method that changes them.
        /// </summary>
        public virtual void AddUser(int iUserID, int iGroupRightID)
        {
            m_loadUserGroups();
            DataRow row = this.DataSet.Tables["user_groups"].Rows.Find(new Object[] { iUserID, this.ID });
            if (row == null)
            {
                row = this.DataSet.Tables["user_groups"].NewRow();
                row["user_id"] = iUserID;
                row["group_id"] = this.ID;
                row["group_right_id"] = iGroupRightID;
                this.DataSet.Tables["user_groups"].Rows.Add(row);
            }
        }
        public virtual void AddUser(int iUserID, int iGroupRightID, int iAdminRightID)
        {
            m_loadUserGroups();
            DataRow row = this.DataSet.Tables["user_groups"].Rows.Find(new Object[] { iUserID, this.ID });
            if (row == null)
            {
                row = this.DataSet.Tables["user_groups"].NewRow();
                row["user_id"] = iUserID;
                row["group_id"] = this.ID;
                row["group_right_id"] = iGroupRightID;
                row["admin_right_id"] = iAdminRightID;
                this.DataSet.Tables["user_groups"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Adds the membership if it is missing and, in every case, overwrites group_right_id,
        /// unlike AddUser.
        /// </summary>
        public virtual void SetGroupRightsToUser(int iUserID, int iGroupRightID)
        {
            m_loadUserGroups();
            DataRow row = this.DataSet.Tables["user_groups"].Rows.Find(new Object[] { iUserID, this.ID });

            if (row == null)
            {
                row = this.DataSet.Tables["user_groups"].NewRow();
                row["user_id"] = iUserID;
                row["group_id"] = this.ID;
                this.DataSet.Tables["user_groups"].Rows.Add(row);
            }
            row["group_right_id"] = iGroupRightID;
        }

        /// <summary>
        /// Same as SetGroupRightsToUser, but also overwrites admin_right_id.
        /// </summary>
        public virtual void SetRightsToUser(int iUserID, int iGroupRightID, int iAdminRightID)
        {
            m_loadUserGroups();
            DataRow row = this.DataSet.Tables["user_groups"].Rows.Find(new Object[] { iUserID, this.ID });

            if (row == null)
            {
                row = this.DataSet.Tables["user_groups"].NewRow();
                row["user_id"] = iUserID;
                row["group_id"] = this.ID;
                this.DataSet.Tables["user_groups"].Rows.Add(row);
            }
            row["group_right_id"] = iGroupRightID;
            row["admin_right_id"] = iAdminRightID;
        }

        public virtual void RemoveUserFromGroup(int iUserID)
        {
            m_loadUserGroups();
            DataRow row = this.DataSet.Tables["user_groups"].Rows.Find(new Object[] { iUserID, this.ID });
            if (row != null)
            {
                // Marks the row for deletion; a row that was added but not yet saved is instead
                // removed from the table at once.
                row.Delete();
            }
        }
        /// <summary>
        /// Adds the table once and fills it only when the flag is clear, using the ID current at
        /// that moment; later membership calls reuse the loaded rows.
        /// </summary>
        private void m_loadUserGroups()
        {
            if (!m_bUserGroupTableAdded)
            {
                AddTable("user_groups");
                m_bUserGroupTableAdded = true;
            }
            if (!m_bUserGroupLoaded)
            {
                string strSQL = "SELECT * FROM user_groups WHERE group_id = " + this.ID + ";";
                this.Fill(strSQL, "user_groups");
                m_bUserGroupLoaded = true;
            }
        }

        protected override void OnLoaded(string strTableName)
        {
            // Only a reload of groups invalidates membership; filling user_groups itself leaves
            // the flag as it is.
            if (strTableName == m_strTableName)
                m_bUserGroupLoaded = false;
            base.OnLoaded(strTableName);
        }

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            // For membership rows, the update is told to skip further processing of the row and
            // the row's changes are accepted directly; groups rows keep the base handling.
            if (e.Row.Table.TableName == "user_groups")
            {
                e.Status = UpdateStatus.SkipCurrentRow;
                e.Row.AcceptChanges();
            }
            else
            {
                base.OnRowInserted(e);
            }
        }
      

    } // class

} // namespace
