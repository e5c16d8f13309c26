/*
 * Stores an ArgumentNotifier's settings in the event_argument_notifier child table, linked by
 * notifier_id to the parent notifier row handled by NotifierDAOSQL. The columns name,
 * start_template and end_template back ArgumentName, StartValue and EndValue. Load and insert
 * hooks keep the child's notifier_id equal to the parent ID.
 */
using System.Data;
using System.Data.Common;

using WelmeRel.Online.Notification.DAO;

using Privitix.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Notification.Argument.DAO
{
    /// <summary>
    /// 
    /// The ArgumentNotifier DAO  
    /// 
    /// </summary>
    public class ArgumentNotifierDAO : NotifierDAOSQL
    {
        private static readonly string CHILD_TABLE = "event_argument_notifier";

        /// <summary>
        /// 
        /// The DAO constructor. 
        /// 
        /// </summary>
        public ArgumentNotifierDAO() : base(true)
        {            
            AddTable(CHILD_TABLE);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);
            // Passing false for createConstraints links parent and child by notifier_id without
            // adding DataSet constraints.
            ds.Relations.Add("argument_notifier_notifier", 
                ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"], 
                ds.Tables[CHILD_TABLE].Columns["notifier_id"], false);
        }

        /// <summary>
        /// The Name property.
        /// </summary>
        public string ArgumentName
        {
            get
            {
                return GetString(CHILD_TABLE, "name");
            }
            set
            {
                SetString(CHILD_TABLE, "name", value);
            }
        }

        /// <summary>
        /// The StartValue property.
        /// </summary>
        public string StartValue
        {
            get
            {
                return GetString(CHILD_TABLE, "start_template");
            }
            set
            {
                SetString(CHILD_TABLE, "start_template", value);
            }
        }

        /// <summary>
        /// The EndValue property.
        /// </summary>
        public string EndValue
        {
            get
            {
                return GetString(CHILD_TABLE, "end_template");
            }
            set
            {
                SetString(CHILD_TABLE, "end_template", value);
            }
        }

        #region DAOBase Members

        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                // The parent ID exists only after its row is inserted, so it is copied into the
                // child here to link the two rows.
                SetInteger(CHILD_TABLE, "notifier_id", ID);
            }
        }

        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                // Child data is fetched only after the parent has loaded, because ID comes from
                // the parent row.
                Fill("SELECT * FROM " + CHILD_TABLE + " WHERE notifier_id = " + ID, CHILD_TABLE);

                if (IsDerivedTableEmpty(CHILD_TABLE))
                {
                    // When no child row exists, notifier_id is still set so later writes are tied
                    // to this notifier.
                    SetInteger(CHILD_TABLE, "notifier_id", ID);
                }
            }            

            base.OnLoaded(strTableName);            
        }

        #endregion
    }
}
