using System;
using Privitix.DAO;
using System.Data;
using Privitix.Message.DAO;
using Privitix.Message;

namespace WelmeRel.Online.Message.DAO
{
    /// <summary>
    /// The DAO for a collection of device definitions in MySQL
    /// </summary>
    public class DeviceDefinitionMapperCollectionDAOMySQL : DeviceDefinitionMapperCollectionDAOSQL
    {
        /// <summary>
        /// Returns the type for items that this collection holds
        /// </summary>
        /// <returns></returns>
        protected override Type GetItemType()
        {
            return typeof(DeviceDefinitionMapperDAO);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionMapperCollectionDAOMySQL()
            : base()
        {
        }
    }

    /// <summary>
    /// The DAO for a collection of device definitions in Microsoft SQL
    /// </summary>
    public class DeviceDefinitionMapperCollectionDAOMSSQL : DeviceDefinitionMapperCollectionDAOSQL
    {
        /// <summary>
        /// Returns the type for items that this collection holds
        /// </summary>
        /// <returns></returns>
        protected override Type GetItemType()
        {
            return typeof(DeviceDefinitionMapperDAO);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionMapperCollectionDAOMSSQL()
            : base()
        {
        }
    }
    /// <summary>
    /// The DAO for a collection of device definitions
    /// </summary>
    public abstract class DeviceDefinitionMapperCollectionDAOSQL : MessageFieldDictionaryCollectionDAOSQL
    {
        /// <summary>
        /// Link table between message field dictionaries and device definitions.
        /// </summary>
        private const string m_strDevDefTableName = "device_def_msg_field_dictionary";

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionMapperCollectionDAOSQL()
        {
            AddTable(m_strDevDefTableName);
            // This relation ties link rows to their dictionary by msg_field_dict_id, so dictionary
            // rows must be loaded before the link rows that refer to them.
            DataSet.Relations.Add("DevDefRelation", DataSet.Tables[BaseTableName].Columns["msg_field_dict_id"], DataSet.Tables[m_strDevDefTableName].Columns["msg_field_dict_id"]);
        }

        /// <summary>
        /// Loads a collection of message field dictionaries
        /// </summary>
        /// <param name="iGroupId">The id of the group that this dictionary belongs to</param>
        public override void LoadByGroup(int iGroupId)
        {
            // The inner join returns only dictionaries with at least one device definition link;
            // unlinked dictionaries of the group are left out. The group id is an integer
            // concatenated into the text.
            string strSql = "SELECT mfd.* FROM " + BaseTableName + " mfd JOIN device_def_msg_field_dictionary ddmfd ON mfd.msg_field_dict_id = ddmfd.msg_field_dict_id WHERE mfd.group_id = " + iGroupId + " ORDER BY name, msg_field_dict_id";
            Fill(strSql, BaseTableName);
            // Link rows are filtered by the same group and loaded after the dictionaries so the
            // relation finds their parents.
            strSql = "SELECT ddmfd.* FROM device_def_msg_field_dictionary ddmfd JOIN " + BaseTableName + " mfd ON mfd.msg_field_dict_id = ddmfd.msg_field_dict_id WHERE mfd.group_id = " + iGroupId + " ORDER BY name, msg_field_dict_id";
            Fill(strSql, m_strDevDefTableName);
        }

    }
}
