using Privitix.DAO;
using System.Data;
using Privitix.Message.DAO;
using Privitix.Message;

namespace WelmeRel.Online.Message.DAO
{
    /// <summary>
    /// A single message field dictionary together with its device definition link row.
    /// </summary>
    public class DeviceDefinitionMapperDAO : MessageFieldDictionaryDAOSQL
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionMapperDAO()
            : base()
        {
           AddTable(m_strDevDefTableName);
           // The relation must be created after the link table is added, since it looks up that
           // table's column.
           DataSet.Relations.Add("DevDefRelation", DataSet.Tables["msg_field_dictionary"].Columns["msg_field_dict_id"], DataSet.Tables[m_strDevDefTableName].Columns["msg_field_dict_id"]);

        }

        private const string m_strDevDefTableName = "device_def_msg_field_dictionary";
        /// <summary>
        /// Gets or sets the id of the device definition
        /// </summary>
        public int DeviceDefinitionId
        {
            get { return GetInteger(m_strDevDefTableName, "dev_def_id"); }
            set { SetInteger(m_strDevDefTableName, "dev_def_id", value); }
        }

        /// <summary>
        /// Handles a new row
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            // Link table inserts skip the base handling; only dictionary and other table inserts
            // reach it.
            if (e.Row.Table.TableName != m_strDevDefTableName)
            {
                base.OnRowInserted(e);
            }
            // Once the dictionary is inserted its new id is copied into the link row, so the link
            // row is saved with the right key.
            if (e.Row.Table.TableName == BaseTableName)
            {
                SetInteger(m_strDevDefTableName, "msg_field_dict_id", ID);
            }
        }

        protected override void OnLoaded(string strLoadedTableName)
        {
            if (strLoadedTableName == BaseTableName)
            {
                // Loads the link row only after the dictionary itself has loaded, because the
                // query needs its id.
                string strSelectSql = "SELECT * FROM device_def_msg_field_dictionary WHERE msg_field_dict_id = " + ID;
                Fill(strSelectSql, m_strDevDefTableName);
                // If no row exists in the device_def_msg_field_dictionary table that is associated with the current message field dictionary,
                // we "copy" that row so that the BaseDao::Update() thinks that we have to save that row
                if (IsDerivedTableEmpty(m_strDevDefTableName))
                {
                    // Create new row
                    SetInteger(m_strDevDefTableName, "msg_field_dict_id", ID);
                }
            }
            base.OnLoaded(strLoadedTableName);
        }
    }
}
