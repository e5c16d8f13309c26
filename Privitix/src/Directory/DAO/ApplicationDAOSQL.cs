/*
 * Wraps one row of the applications table, with loading by ID, typed access to its columns, and a
 * few live queries against related tables keyed on the loaded row's ID. UserCount and both
 * IsInApplication overloads run their own scalar query each time they are read or called, so they
 * reflect the database rather than unsaved edits. Update saves through the base class. When the
 * row was removed, it also asks QueryCache to clear after the transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class ApplicationDAOSQL : DAOItem
    {
        public ApplicationDAOSQL() : base("applications", true) 
        {
        }

        public ApplicationDAOSQL(DataRow dataRow) : base("applications", true)
        {
            LoadByDataRow(dataRow);
        }


        /// <summary>
        /// Throws ApplicationNotFoundException carrying the ID when no row comes back, so a caller
        /// does not continue with an empty object.
        /// </summary>
        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM applications WHERE application_id = " + iID + ";");
            if (IsBaseEmpty)
                throw new ApplicationNotFoundException("The Application was not found. ID = "+iID);
        }

        public virtual String Name
        {
            get
            {
                return this.GetString("name");
            }
            set
            {
                this.SetString("name", value);
            }
        }

        public virtual String Description
        {
            get
            {
                return this.GetString("description");
            }
            set
            {
                this.SetString("description", value);
            }
        }

        public virtual int ApplicationTemplateID
        {
            get
            {
                return this.GetInteger("app_template_id");
            }
            set
            {
                this.SetInteger("app_template_id", value);
            }
        }

        public virtual int MaxUsers
        {
            get
            {
                return this.GetInteger("max_users");
            }
            set
            {
                this.SetInteger("max_users", value);
            }
        }

        public virtual DateTime Expire
        {
            get
            {
                return this.GetUtcDateTime("expire");
            }
            set
            {
                this.SetUtcDateTime("expire", value);
            }
        }

        public virtual int PasswordExpireDays
        {
            get
            {
                return GetInteger("password_expire_days");
            }
            set
            {
                SetInteger("password_expire_days", value);
            }
        }

        public virtual Version Version
        {
            get
            {
                String strVersion = GetString("version");
                return String.IsNullOrEmpty(strVersion) ? new Version("0.0.0.0") : new Version(strVersion);
            }
            set
            {
                if (value != null)
                    SetString("version", value.ToString());
            }
        }

        public DateTime Created
        {
            get
            {
                return this.GetUtcDateTime("created");
            }
        }

        /// <summary>
        /// Counts distinct users in this application's tags other than _Master whose tag carries
        /// the _DeviceLogin privilege; a user in several such tags counts once. Unlike
        /// lic_user_count in the application reader, this count does not filter on users.active.
        /// </summary>
        public virtual long UserCount
        {
            get
            {
                object val = ExecuteScalar(
                    "SELECT COUNT(DISTINCT u.user_id) AS user_count " +
                    "FROM users u " +
                    "JOIN tag_users tu ON tu.user_id = u.user_id " +
                    "JOIN tag t ON t.tag_id = tu.tag_id AND t.tag_name <> '_Master' " +
                    "JOIN tag_privileges tp ON tp.tag_id = tu.tag_id " +
                    "JOIN privilege p ON p.privilege_id = tp.privilege_id AND p.name = '_DeviceLogin' " +
                    "WHERE t.application_id = " + ID);
                return long.Parse(val.ToString());
            }
        }

        public virtual bool Deleted
        {
            get
            {
                return GetBool("deleted");
            }

            set
            {
                SetBool("deleted", value);
            }
        }

        /// <summary>
        /// A user counts as in the application when any user_groups row links them to a group of
        /// this application. Such a row makes the scalar non-null.
        /// </summary>
        public virtual bool IsInApplication(int iUserID)
        {
            object val = ExecuteScalar(
                "SELECT DISTINCT ug.user_id " + 
                "FROM user_groups ug " +
                "JOIN groups g ON g.group_id = ug.group_id " +
                "WHERE g.application_id = " + ID +
                " AND ug.user_id = " + iUserID);

            return (val != null);
        }

        /// <summary>
        /// With bAll false, one member among the IDs is enough. With bAll true, the distinct member
        /// count must equal the number of IDs passed. For IDs {3, 5, 5} where both users are
        /// members, the count is 2 against 3 items, so bAll true gives false. The sequence is
        /// enumerated twice, once to build the IN list and once to count it.
        /// </summary>
        public virtual bool IsInApplication(IEnumerable<int> arrUserIDs, bool bAll)
        {
            bool bInApp = false;
            String strCmd = "SELECT COUNT(DISTINCT ug.user_id) " +
                "FROM user_groups ug " +
                "JOIN groups g ON g.group_id = ug.group_id " +
                "WHERE g.application_id = " + ID +
                " AND ug.user_id IN " + BuildWhereInSQLString<int>(arrUserIDs);
            object val = ExecuteScalar(strCmd);

            if (val != null && !bAll)
            {
                bInApp = (Convert.ToInt64(val) > 0);
            }
            else if (val != null)
            {
                bInApp = (Convert.ToInt64(val) == new List<int>(arrUserIDs).Count);
            }

            return bInApp;
        }

        /// <summary>
        /// The cache is cleared only when the base reports the row as removed, so ordinary edits
        /// leave cached query results in place.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (IsBaseRemoved)
                QueryCache.GetInstance().ClearAfterTransaction();
        }
    }
}
