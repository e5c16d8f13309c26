/*
 * Loads and edits one admin-right record from admin_rights, found by ID, by name, by name within a
 * namespace, or by the right a given user holds in a given group through the user_groups link
 * table. Each loader fills the admin_rights table of the shared DataSet. Each loader reports
 * success from IsBaseEmpty, except LoadByID, which throws instead. The AdminRight property stores
 * the right as its string form, and the static GetAdminRight turns such a string back into a
 * value.
 */
using System;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class AdminRightsDAOSQL : DAOItem
    {
        /// <summary>
        /// Registers user_groups in the DataSet and keeps a reference to its row collection; both
        /// constructors call it before anything can fill that table.
        /// </summary>
        private void m_initTable()
        {
            AddTable("user_groups");
            m_rowUserColl = DataSet.Tables["user_groups"].Rows;
        }

        private const string m_strAdminRightsTableName = "admin_rights";

        private DataRowCollection m_rowUserColl = null;

        public AdminRightsDAOSQL()
            : base("admin_rights")
        {
            m_initTable();
        }

        /// <summary>
        /// ImportRow copies the given row, keeping its values and row state, into admin_rights, so
        /// later edits here do not touch the source table.
        /// </summary>
        public AdminRightsDAOSQL(DataRow dataRow)
            : base("admin_rights")
        {
            m_initTable();
            DataSet.Tables[m_strAdminRightsTableName].ImportRow(dataRow);
        }

        /// <summary>
        /// Returns true when a user_groups entry for this user and group points at an existing
        /// right through admin_right_id, and false when there is no such link or right.
        /// </summary>
        public virtual bool LoadByUserAndGroup(int iUserID, int iGroupID)
        {
            String strCmd = String.Format(
                "SELECT ar.* FROM admin_rights ar JOIN user_groups ug ON ug.admin_right_id = ar.admin_right_id WHERE ug.user_id = {0} AND ug.group_id = {1}",
                iUserID,
                iGroupID
            );

            Fill(strCmd, m_strAdminRightsTableName);
            return !IsBaseEmpty;
        }

        public override void LoadByID(int iID)
        {
            String strCmd = "SELECT * FROM admin_rights WHERE admin_right_id = " + iID + ";";
            Fill(strCmd, m_strAdminRightsTableName);
            if (IsBaseEmpty)
            {
                throw new GroupRightsNotFoundException("AdminRights not found.");
            }
        }

        /// <summary>
        /// Matches admin_right_name against the right's string form, the same form the AdminRight
        /// setter writes, so a value stored through the setter can be found here.
        /// </summary>
        public virtual bool LoadByName(AdminRight right)
        {
            String strCmd = 
                "SELECT * FROM admin_rights WHERE admin_right_name = '" + EscapeString(right.ToString()) + "';";
            Fill(strCmd, m_strAdminRightsTableName);
            return !IsBaseEmpty;
        }

        public virtual bool LoadByNamespaceAndName(String strNamespace, AdminRight right)
        {
            String strCmd =
                "SELECT * FROM admin_rights WHERE admin_right_name = '" + EscapeString(right.ToString()) + "' AND namespace = '" + EscapeString(strNamespace) + "'";
            Fill(strCmd, m_strAdminRightsTableName);
            return !IsBaseEmpty;
        }

        /// <summary>
        /// The getter maps the stored name back through GetAdminRight, so an unknown or missing
        /// name reads as AdminRight.Undefined rather than failing.
        /// </summary>
        public virtual AdminRight AdminRight
        {
            get
            {
                String strRight = this.GetString("admin_right_name");

                return AdminRightsDAOSQL.GetAdminRight(strRight);
            }
            set
            {
                this.SetString("admin_right_name", value.ToString());
            }
        }

        public virtual String Namespace
        {
            get
            {
                return this.GetString("namespace");
            }
            set
            {
                this.SetString("namespace", value);
            }
        }

        /// <summary>
        /// Clearing the rows first makes the table hold only this group's user_groups entries
        /// instead of adding them to rows left by an earlier call.
        /// </summary>
        private void m_getUsers(int iGroupID)
        {
            String strCmd = "SELECT * FROM user_groups WHERE group_id = " + iGroupID;
            this.DataSet.Tables["user_groups"].Rows.Clear();
            Fill(strCmd, "user_groups");
        }

        /// <summary>
        /// The input is lowered before the switch, so the match ignores case: "Owner" and "OWNER"
        /// both give Owner, while null or any name outside the five cases, such as "admin", gives
        /// Undefined.
        /// </summary>
        public static AdminRight GetAdminRight(String strAdminRight)
        {
            AdminRight adminRight = AdminRight.Undefined;

            if (strAdminRight == null)
            {
                return adminRight;
            }

            switch (strAdminRight.ToLower())
            {
                case "owner":
                    adminRight = AdminRight.Owner;
                    break;
                case "member":
                    adminRight = AdminRight.Member;
                    break;
                case "pending":
                    adminRight = AdminRight.Pending;
                    break;
                case "moderator":
                    adminRight = AdminRight.Moderator;
                    break;
                case "prospect":
                    adminRight = AdminRight.Prospect;
                    break;
            }

            return adminRight;
        }

    }
}
