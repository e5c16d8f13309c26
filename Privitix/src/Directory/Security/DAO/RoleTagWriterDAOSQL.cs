/*
 * Extends the user-tag writer so a role tag also carries its privileges and per-object access
 * restrictions, held in three extra DataSet tables: privilege, tag_privileges and
 * tag_privileges_obj. When the tag row loads, OnLoaded fills those tables for the tag's ID. Every
 * loader first clears them and drops the cached Privileges list, so nothing from a previous tag
 * remains. Callers edit the Privileges list and the restriction rows in memory. Update checks that
 * the name is unique within the application, rewrites tag_privileges to match the list, and saves
 * through the base. The MSSQL and MySQL classes add nothing to the shared SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.Directory.DAO;

namespace Privitix.Directory.Security.DAO
{
    public class RoleTagWriterDAOMSSQL : RoleTagWriterDAOSQL
    {
        public RoleTagWriterDAOMSSQL()
        {
        }
    }

    public class RoleTagWriterDAOMySQL : RoleTagWriterDAOSQL
    {
        public RoleTagWriterDAOMySQL()
        {
        }
    }

    public abstract class RoleTagWriterDAOSQL : UserTagWriterDAOSQL
    {
        private static readonly string PRIVILEGES_TABLE = "privilege";
        private static readonly string PRIVILEGES_TAG_TABLE = "tag_privileges";
        private static readonly string PRIVILEGES_TAG_OBJ_TABLE = "tag_privileges_obj";
        
        /// <summary>
        /// The relation links each tag row to its tag_privileges rows by tag_id, and the constraint
        /// it creates by default carries a change of the tag's key over to those rows.
        /// </summary>
        public RoleTagWriterDAOSQL()
        {
            AddTable(PRIVILEGES_TABLE);
            AddTable(PRIVILEGES_TAG_TABLE);
            AddTable(PRIVILEGES_TAG_OBJ_TABLE);

            DataSet.Relations.Add("tag_priv_rel",
                DataSet.Tables[PARENT_TABLE_NAME].Columns["tag_id"],
                DataSet.Tables[PRIVILEGES_TAG_TABLE].Columns["tag_id"]);
        }

        /// <summary>
        /// Only role tags match, because the filter requires bo_type to be RoleTagWriter's full
        /// type name, so a user tag with the same name is not loaded. All five tables are emptied
        /// and the cache dropped before the fill, so the loaded tag inherits no rows from one
        /// loaded earlier.
        /// </summary>
        public override void LoadByName(string strName, int iApplicationID)
        {
            DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Clear();
            DataSet.Tables[PRIVILEGES_TAG_TABLE].Clear();
            DataSet.Tables[PRIVILEGES_TABLE].Clear();
            DataSet.Tables[ChildTableName].Clear();
            DataSet.Tables[PARENT_TABLE_NAME].Clear();
            m_Privileges = null;
            
            string cmd = 
                "SELECT t.* " +
                "FROM tag t " +
                "WHERE application_id = " + iApplicationID +
                " AND tag_name = '" + EscapeString(strName) + 
                "' AND bo_type = '" + typeof(RoleTagWriter).FullName + "'";
            Fill(cmd, PARENT_TABLE_NAME);
        }

        /// <summary>
        /// Only the privilege tables and the cache are reset here; the tag and child tables are
        /// left to the base loader.
        /// </summary>
        public override void LoadByID(int iID)
        {
            DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Clear();
            DataSet.Tables[PRIVILEGES_TAG_TABLE].Clear();
            DataSet.Tables[PRIVILEGES_TABLE].Clear();
            m_Privileges = null;
            
            base.LoadByID(iID);
        }

        public override void LoadByApplicationAndID(int iApplicationID, int iID)
        {
            DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Clear();
            DataSet.Tables[PRIVILEGES_TAG_TABLE].Clear();
            DataSet.Tables[PRIVILEGES_TABLE].Clear();
            m_Privileges = null;
            
            base.LoadByApplicationAndID(iApplicationID, iID);
        }

        public bool AutoAllowNewItems
        {
            get
            {
                return GetBool(PARENT_TABLE_NAME, "allow_new_items");
            }
            set
            {
                SetBool(PARENT_TABLE_NAME, "allow_new_items", value);
            }
        }

        /// <summary>
        /// Null means the list has not been built from the privilege table yet; every loader resets
        /// it to null.
        /// </summary>
        private List<Privilege> m_Privileges;
        /// <summary>
        /// Built once from the privilege table and then reused. The tags column is split on commas,
        /// and an empty value gives null rather than an empty array. Update turns this list into
        /// tag_privileges rows, so adding or removing Privilege objects in it is how assignments
        /// change.
        /// </summary>
        public List<Privilege> Privileges
        {
            get
            {
                if (m_Privileges == null)
                {
                    m_Privileges = new List<Privilege>();
                    foreach (DataRow row in DataSet.Tables[PRIVILEGES_TABLE].Rows)
                    {
                        string tags = GetString("tags", row);
                        string[] arrTags = (!String.IsNullOrEmpty(tags) ? tags.Split(',') : null);
                        m_Privileges.Add(new Privilege(
                            GetInteger("privilege_id", row),
                            GetString("name", row),
                            GetString("description", row),
                            GetString("category", row),
                            GetBool("managable", row),
                            arrTags,
                            GetString("bo_reader_assembly_name", row),
                            GetString("bo_reader_type_name", row),
                            (PrivilegeKind)GetInteger("kind", row),
                            GetBool("app_local_objs", row)
                            ));
                    }
                }
                return m_Privileges;
            }
        }

        /// <summary>
        /// A restriction matches on privilege ID, object ID and the full name of the type the
        /// object represents.
        /// </summary>
        public bool ContainsObjectReference(Privilege privilege, IBORepresentation or)
        {
            DataRow tagObjDR = FindRow(
                PRIVILEGES_TAG_OBJ_TABLE,
                delegate(DataRow dr)
                {
                    return
                        (
                        GetInteger("privilege_id", dr) == privilege.ID &&
                        GetInteger("obj_id", dr) == or.ID &&
                        GetString("obj_bo_type", dr) == or.RepresentingBOType.FullName
                        );
                }
            );
            
            return (tagObjDR != null);
        }

        /// <summary>
        /// Finds or creates the restriction row for this privilege and object, then writes the tag,
        /// privilege and object values into it. The result is true only when a new row was added,
        /// so a repeated call adds no second row and returns false.
        /// </summary>
        public bool DenyAccessToObject(Privilege p, IBORepresentation or)
        {
            bool bLoaded = false;
            DataRow tagObjDR = FindRow(
                PRIVILEGES_TAG_OBJ_TABLE,
                delegate(DataRow dr)
                {
                    return
                        (
                        GetInteger("privilege_id", dr) == p.ID &&
                        GetInteger("obj_id", dr) == or.ID &&
                        GetString("obj_bo_type", dr) == or.RepresentingBOType.FullName
                        );
                }
            );

            if (tagObjDR == null)
                tagObjDR = DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].NewRow();

            // tag_id comes from the tag's current row, which may not be saved yet; OnRowInserted
            // later writes the tag's ID onto these rows.
            int iTagID = GetInteger("tag_id", BaseDataRow);
            SetInteger(tagObjDR, "tag_id", iTagID);
            SetInteger(tagObjDR, "privilege_id", p.ID);
            SetInteger(tagObjDR, "obj_id", or.ID);
            SetString(tagObjDR, "obj_bo_type", or.RepresentingBOType.FullName);

            if (tagObjDR.RowState == DataRowState.Detached)
            {
                bLoaded = true;
                DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Rows.Add(tagObjDR);
            }

            return bLoaded;
        }

        /// <summary>
        /// Deletes at most one matching row, and the loop stops right after the delete, so it never
        /// continues over a collection the delete may have changed.
        /// </summary>
        public bool RemoveAccessRestriction(Privilege p, IBORepresentation bor)
        {
            bool bRemoved = false;
            foreach (DataRow dr in DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;
                if (GetInteger("obj_id", dr) == bor.ID &&
                    GetString("obj_bo_type", dr)  == bor.RepresentingBOType.FullName &&
                    GetInteger("privilege_id", dr) == p.ID)
                {
                    bRemoved = true;
                    dr.Delete();
                    break;
                }
            }
            return bRemoved;
        }

        public int RemoveAllAccessRestrictions(int iObjID, Type type)
        {
            int nRemoved = 0;
            
            // The loop runs over a snapshot of the rows, so deleting a row, which removes an
            // added row from the collection, does not disturb enumeration.
            foreach (DataRow dr in DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Select())
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                if (GetInteger("obj_id", dr) == iObjID &&
                    GetString("obj_bo_type", dr) == type.FullName) 
                {
                    nRemoved++;
                    dr.Delete();
                }
            }

            return nRemoved;
        }

        /// <summary>
        /// Skips deleted rows and reports each restriction with this tag's ID and the privilege
        /// name, which is looked up by ID in Privileges.
        /// </summary>
        public IEnumerable<AccessRestrictionBag> GetAccessRestrictions()
        {
            foreach (DataRow dr in DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                int iPrivilegeID = GetInteger("privilege_id", dr);
                yield return new AccessRestrictionBag(
                    ID,
                    iPrivilegeID,
                    Privileges.Find(delegate(Privilege p) { return p.ID == iPrivilegeID; }).Name,
                    GetInteger("obj_id", dr),
                    GetString("obj_bo_type", dr)
                );
            }
        }

        public bool Hidden
        {
            get
            {
                return GetBool(PARENT_TABLE_NAME, "hidden");
            }
            set
            {
                SetBool(PARENT_TABLE_NAME, "hidden", value);
            }
        }

        public RoleTagKind Kind
        {
            get
            {
                return (RoleTagKind)GetInteger(PARENT_TABLE_NAME, "role_tag_kind");
            }
            set
            {
                SetInteger(PARENT_TABLE_NAME, "role_tag_kind", (int)value);
            }
        }

        /// <summary>
        /// An empty parent table means the tag row is not in it yet, so the row is added before the
        /// checks and the save.
        /// </summary>
        public override void Update()
        {
            if (DataSet.Tables[PARENT_TABLE_NAME].Rows.Count == 0)
                DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(BaseDataRow);

            if (BaseDataRow.RowState != DataRowState.Deleted)
            {
                // The count leaves out the tag's own ID, so saving with an unchanged name passes.
                // Any other role tag with that name in the application raises DirectoryException
                // with code EX_DUPLICATED_ROLENAME.
                long iDuplicateNames = Convert.ToInt64(ExecuteScalar(
                    "SELECT COUNT(tag_id)" +
                    " FROM tag" +
                    " WHERE application_id = " + ApplicationID +
                    " AND tag_name = '" + EscapeString(Name) + 
                    "' AND bo_type = '" + typeof(RoleTagWriter).FullName + "'" +
                    " AND tag_id <> " + ID
                ));
                if (iDuplicateNames > 0)
                    throw new DirectoryException("RoleTag with name: " + Name + " already exists in application", "EX_DUPLICATED_ROLENAME");

                // Syncs tag_privileges with Privileges: stored rows whose ID is no longer listed
                // are deleted, every ID seen is struck from the list, and each ID that remains
                // gets a new row. With stored {1, 2} and Privileges {2, 3}, row 1 is deleted, row
                // 2 stays, and one row for 3 is added.
                List<int> lstPrivIDs = Privileges.ConvertAll(delegate(Privilege p) { return p.ID; });

                foreach (DataRow row in DataSet.Tables[PRIVILEGES_TAG_TABLE].Rows)
                {
                    int iPrivID = GetInteger("privilege_id", row);
                    if (!lstPrivIDs.Contains(iPrivID))
                        row.Delete();

                    lstPrivIDs.Remove(iPrivID);
                }

                foreach (int iPrivID in lstPrivIDs)
                {
                    DataRow newPrivRole = DataSet.Tables[PRIVILEGES_TAG_TABLE].NewRow();
                    SetInteger(newPrivRole, "privilege_id", iPrivID);
                    SetInteger(newPrivRole, "tag_id", GetInteger(PARENT_TABLE_NAME, "tag_id"));
                    DataSet.Tables[PRIVILEGES_TAG_TABLE].Rows.Add(newPrivRole);
                }
            }
            base.Update();
        }

        /// <summary>
        /// After the tag row loads, three follow-up fills bring in the tag's privileges, its
        /// tag_privileges links and its object restrictions, all keyed on the loaded ID; loads of
        /// other tables pass straight to the base.
        /// </summary>
        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                Fill("SELECT p.* " + 
                    "FROM " + PRIVILEGES_TABLE + " p " +
                    "JOIN " + PRIVILEGES_TAG_TABLE + " pt ON pt.privilege_id = p.privilege_id AND pt.tag_id = " + ID,
                    PRIVILEGES_TABLE);

                Fill("SELECT pt.* " +
                    "FROM " + PRIVILEGES_TAG_TABLE + " pt " +
                    "WHERE pt.tag_id = " + ID,
                    PRIVILEGES_TAG_TABLE);

                Fill("SELECT pto.* " +
                    "FROM " + PRIVILEGES_TAG_OBJ_TABLE + " pto " +
                    "WHERE pto.tag_id = " + ID,
                    PRIVILEGES_TAG_OBJ_TABLE);
            }

            base.OnLoaded(strTableName);
        }

        /// <summary>
        /// The base handler runs first. Once a tag row is inserted, every live tag_privileges_obj
        /// row is given the tag's ID, because the relation added in the constructor covers
        /// tag_privileges only.
        /// </summary>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                foreach (DataRow row in DataSet.Tables[PRIVILEGES_TAG_OBJ_TABLE].Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        continue;

                    SetInteger(row, "tag_id", ID);
                }
            }
        }
    }
}
