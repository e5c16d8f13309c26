/*
 * Loads and saves one user template row with its item rows, keeping both in one DataSet linked by
 * user_template_id. LoadByID fills the template, and the OnLoaded hook then fills its items. The
 * Items property turns the item rows into a cached list that callers edit in place. Update merges
 * that list back into the item rows by field_id, deleting, changing or adding rows. After the
 * template row is inserted, OnRowInserted copies the new ID onto every item row.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Read/write user templates
    /// </summary>
    public class UserTemplateDAO : DAOItem
    {
        private static readonly string m_strParentTableName = "user_template"; // The parentTable name
        private static readonly string m_strChildTableName = "user_template_item"; // The child table (tags) in the dataset

        /// <summary>
        /// Cached item list, built on the first Items read. It is set back to null after a parent
        /// load and after Update, so the next read rebuilds it from the item table.
        /// </summary>
        private List<UserTemplateItem> m_lstItems = null;

        public UserTemplateDAO()
            : base(m_strParentTableName)
        {
            AddTable(m_strChildTableName);

            DataSet.Relations.Add(
                "user_template_id",
                DataSet.Tables[m_strParentTableName].Columns["user_template_id"],
                DataSet.Tables[m_strChildTableName].Columns["user_template_id"]);

            // New template rows get keys -1, -2, -3 and so on, which stay apart from positive
            // database keys until the insert brings back a real ID.
            DataSet.Tables[m_strParentTableName].Columns["user_template_id"].AutoIncrement = true;
            DataSet.Tables[m_strParentTableName].Columns["user_template_id"].AutoIncrementSeed = -1;
            DataSet.Tables[m_strParentTableName].Columns["user_template_id"].AutoIncrementStep = -1;

            // Item rows count their own keys down from -1 in the same way.
            DataSet.Tables[m_strChildTableName].Columns["user_template_item_id"].AutoIncrement = true;
            DataSet.Tables[m_strChildTableName].Columns["user_template_item_id"].AutoIncrementSeed = -1;
            DataSet.Tables[m_strChildTableName].Columns["user_template_item_id"].AutoIncrementStep = -1;
        }

        /// <summary>
        /// Get/set ApplicationID
        /// </summary>
        public int ApplicationID
        {
            get { return GetInteger(m_strParentTableName, "application_id"); }
            set { SetInteger(m_strParentTableName, "application_id", value); }
        }

        /// <summary>
        /// Get/set name
        /// </summary>
        public string Name
        {
            get { return GetString(m_strParentTableName, "template_name"); }
            set { SetString(m_strParentTableName, "template_name", value); }
        }

        /// <summary>
        /// Get/set AccesMask
        /// </summary>
        public bool IsAccessMask
        {
            get { return GetBool(m_strParentTableName, "access_mask"); }
            set { SetBool(m_strParentTableName, "access_mask", value); }
        }

        /// <summary>
        /// Items of the user template
        /// </summary>
        public List<UserTemplateItem> Items
        {
            get
            {
                // The list is built once from whatever item rows the table holds at that moment,
                // so later row changes are not seen until the cache is cleared.
                if(m_lstItems == null)
                {
                    m_lstItems = new List<UserTemplateItem>();

                    foreach(DataRow row in DataSet.Tables[m_strChildTableName].Rows)
                    {
                        UserTemplateItem item = new UserTemplateItem();
                        item.ID = GetInteger("user_template_item_id", row);
                        item.UserTemplateID = GetInteger("user_template_id", row);
                        item.FieldID = GetString("field_id", row);
                        item.Visible = GetBool("visible", row);
                        item.Required = GetBool("required", row);
                        // UserTemplate.DefaultValueAsObject turns the stored text into a typed
                        // default value, and Update converts it back with DefaultValueAsString.
                        item.DefaultValue = UserTemplate.DefaultValueAsObject(GetString("default_value", row));

                        m_lstItems.Add(item);
                    }
                }

                return m_lstItems;
            }
        }

        /// <summary>
        /// Has no business-object type name: the getter yields an empty string and the setter
        /// discards its value.
        /// </summary>
        public override string BOType
        {
            get { return string.Empty; }
            set { }
        }

        public override void LoadByID(int iID)
        {
            Fill(
                "SELECT * FROM " + m_strParentTableName +
                " WHERE user_template_id = " + iID,
                m_strParentTableName);
        }

        /// <summary>
        /// After the template table loads, the cached list is dropped and the items for this.ID are
        /// read, so LoadByID brings in both tables.
        /// </summary>
        protected override void OnLoaded(string strTableName)
        {
            base.OnLoaded(strTableName);

            if(strTableName == m_strParentTableName)
            {
                m_lstItems = null;

                Fill(
                    "SELECT * FROM " + m_strChildTableName +
                    " WHERE user_template_id = " + this.ID,
                    m_strChildTableName);
            }
        }

        public override void Update()
        {
            // A new template's base row is not yet in its table and must be added before item rows
            // can refer to its ID.
            if(IsBaseNew)
            {
                DataSet.Tables[m_strParentTableName].Rows.Add(BaseDataRow);
            }

            // update child rows
            if(BaseDataRow.RowState != DataRowState.Deleted)
            {
                // Edits must be made to an Items list read before this call. If Items was never
                // read, it is built now from the freshly filled rows, every row finds itself and
                // nothing changes.
                Fill(
                    "SELECT * FROM " + m_strChildTableName +
                    " WHERE user_template_id = " + this.ID,
                    m_strChildTableName);

                int iParentID = GetInteger(m_strParentTableName, "user_template_id");
                DataTable dt = DataSet.Tables[m_strChildTableName];

                foreach(DataRow row in dt.Rows)
                {
                    string strFieldID = GetString("field_id", row);
                    // Each matched item is removed from Items once its row is updated, so after
                    // the loop the list holds only items with no row yet. Example: rows A and B
                    // with Items B and C delete A, update B and leave C to be added.
                    UserTemplateItem item = Items.Find(uti => uti.FieldID == strFieldID);

                    if(item == null)
                    {
                        // delete
                        row.Delete();
                    }
                    else
                    {
                        // update
                        SetBool(row, "visible", item.Visible);
                        SetBool(row, "required", item.Required);
                        SetString(row,
                            "default_value",
                            UserTemplate.DefaultValueAsString(item.DefaultValue));

                        Items.Remove(item);
                    }
                }

                // add new items
                foreach(UserTemplateItem item in Items)
                {
                    DataRow row = dt.NewRow();

                    // For a new template, iParentID is still the negative temporary key, and
                    // OnRowInserted replaces it after the insert.
                    SetInteger(row, "user_template_id", iParentID);
                    SetString(row, "field_id", item.FieldID);
                    SetBool(row, "visible", item.Visible);
                    SetBool(row, "required", item.Required);
                    SetString(row, 
                        "default_value", 
                        UserTemplate.DefaultValueAsString(item.DefaultValue));

                    dt.Rows.Add(row);
                }

                // The caller's list has been consumed by the merge, so the cache is dropped and
                // rebuilt from the item table on the next read.
                m_lstItems = null;
            }

            base.Update();
        }

        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            // Only a template insert gets here. Every loaded item row then takes the template's
            // ID, including rows that already carried it.
            if(e.Row.Table.TableName == m_strParentTableName)
            {
                // update parent id on child rows
                foreach(DataRow row in DataSet.Tables[m_strChildTableName].Rows)
                {
                    SetInteger(row, "user_template_id", ID);
                }
            }
        }
    }
}
