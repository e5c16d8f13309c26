/*
 * Maps one gate_event_argument row to event id, description, a value stored as data plus type, and
 * a localization key. A subclass can name a child table in ChildTableName; the child rows are then
 * linked to that row by gate_event_argument_id. LoadByID fills the base row and any child rows,
 * and throws if the base row is missing. OnRowInserted pushes the base row's ID into the child
 * table after the base row is inserted. SetNew re-marks unchanged rows as added.
 */
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Event.DAO
{
    public abstract class EventArgumentWriterDAOSQL  : DAOItem
    {

        #region constants
        private const string TABLE_NAME = "gate_event_argument";
        #endregion

        #region Constructors

        public EventArgumentWriterDAOSQL() : base(TABLE_NAME)
        {
            // Seed -1 with step -1 gives new unsaved rows the keys -1, -2, -3 and so on, until
            // OnRowInserted copies the stored ID into the child.
            DataSet.Tables[TABLE_NAME].Columns["gate_event_argument_id"].AutoIncrement = true;
            DataSet.Tables[TABLE_NAME].Columns["gate_event_argument_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TABLE_NAME].Columns["gate_event_argument_id"].AutoIncrementStep = -1;

            // ChildTableName is virtual and is read inside this constructor. An override therefore
            // runs before the subclass constructor body, so it must not depend on fields that
            // constructor sets.
            if (ChildTableName != null)
            {
                AddTable(ChildTableName);
                // The relation ties each child row to the base row through gate_event_argument_id.
                // Both tables must already exist in the DataSet, which is why AddTable runs first.
                DataSet.Relations.Add("event_arg_rel", DataSet.Tables[TABLE_NAME].Columns["gate_event_argument_id"], DataSet.Tables[ChildTableName].Columns["gate_event_argument_id"]);
            }
        }

        #endregion

        #region Public Methods

        public virtual long EventID
        {
            get
            {
                return GetLong(TABLE_NAME, "gate_event_id");
            }
            set
            {
                SetLong(TABLE_NAME, "gate_event_id", value);
            }
        }

        public virtual string Description
        {
            get
            {
                return GetString(TABLE_NAME, "argument_description");
            }
            set
            {
                SetString(TABLE_NAME, "argument_description", value);
            }
        }

        /// <summary>
        /// The value is spread over two columns: value_data holds the data and value_type holds its
        /// type. The setter writes both, and the getter reads both back.
        /// </summary>
        public virtual object Value
        {
            get
            {
                return GetValueData(null, "value_data", "value_type");
            }
            set
            {
                SetValueDataAndType(value, "value_data", "value_type");
            }
        }

        /// <summary>
        /// Unlike the other properties, these calls use the GetString and SetString overloads that
        /// take no table name.
        /// </summary>
        public virtual string LocalizationKey
        {
            get
            {
                return GetString("localization_key");
            }
            set
            {
                SetString("localization_key", value);
            }
        }

        /// <summary>
        /// Returning null means the argument has no child table. In that case the constructor,
        /// LoadByID, SetNew and OnRowInserted all skip the child-table steps.
        /// </summary>
        protected virtual string ChildTableName
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Protected & Private Methods

        /// <summary>
        /// DataRow.SetAdded only works on Unchanged rows, so rows already Added, Modified or
        /// Deleted are left as they are. Rows marked here are treated as inserts on the next
        /// update.
        /// </summary>
        public void SetNew()
        {
            if (BaseDataRow.RowState == DataRowState.Unchanged)
                BaseDataRow.SetAdded();
            if (ChildTableName != null)
                foreach (DataRow childRow in DataSet.Tables[ChildTableName].Rows)
                    if (childRow.RowState == DataRowState.Unchanged)
                        childRow.SetAdded();
        }

        public override void LoadByID(int iID)
        {
            // The ID is an int concatenated into the SQL, so no quoting is needed.
            Fill("SELECT * FROM gate_event_argument WHERE gate_event_argument_id = " + iID, TABLE_NAME);

            if (ChildTableName != null)
            {
                Fill("SELECT * FROM " + ChildTableName + " WHERE gate_event_argument_id = " + iID, ChildTableName);

                // If this argument doesn't contain a value, insert the ID here to avoid a SQL Constraint and a
                // DBUpdateException later on
                if (IsDerivedTableEmpty(ChildTableName))
                {
                    SetInteger(ChildTableName, "gate_event_argument_id", ID);
                }
            }

            // This check runs after the child table has been queried, so a missing base row still
            // costs the child query before the exception.
            if (IsBaseEmpty)
            {
                throw new EventArgumentNotFoundException("The EventArgument was not found.");
            }
        }

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            // Set the gate_event_argument_id for the child table
            if (ChildTableName != null && e.Row.Table.TableName == BaseTableName)
            {
                SetInteger(ChildTableName, "gate_event_argument_id", ID);
            }
        }

        #endregion
    }

    /// <summary>
    /// Adds nothing of its own; it inherits all of the SQL behaviour above.
    /// </summary>
    public class EventArgumentWriterDAOMSSQL : EventArgumentWriterDAOSQL
    {
    }

    public class EventArgumentWriterDAOMySQL : EventArgumentWriterDAOSQL
    {

    }

}
