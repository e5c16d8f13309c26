/*
 * Maps one device definition, stored in device_def, onto a DataSet-backed object together with its
 * child tables: message field links, supported gate commands and named meta fields. A separate
 * reader builds the SELECT used to look definitions up. The writable class fills each child table
 * lazily on first use and tracks that with per-table flags. The enumerating properties use
 * separate joined "_read" tables. Meta fields are held both as DataRows and as a cached list;
 * AddMetaField, RemoveMetaField and ClearMetaFields set that list to null so the next MetaFields
 * read rebuilds it. Row edits stay in the DataSet, where OnRowInserted copies the new definition
 * ID onto pending meta field rows, while command alias changes go straight to the database.
 */
namespace WelmeRel.Online.Directory.DAO
{
    using System;
    using System.Data;
    using System.Collections;
    using System.Collections.Generic;

    using Privitix.Reflection.DAO;
    using Privitix.Reflection;
    using MessageField=Privitix.Message.MessageField;
    using Privitix.DAO;

    /// <summary>
    /// Writable DAO for one device definition: the main row and its link tables are filled into the
    /// inherited DataSet and edited as DataRows, and the flags below decide whether a child table
    /// is fetched again.
    /// </summary>
    public abstract class DeviceDefinitionDAOSQL : TypeInstanceDAOSQL
    {
        const string m_strTableName = "device_def";
        const string m_strFieldLinkTable = "device_def_field";
        /// <summary>
        /// The two "_read" names hold joined query results for the enumerating properties; they are
        /// not registered with AddTable and are created in the DataSet by the read loaders on first
        /// use.
        /// </summary>
        const string m_strFieldLinkTableForRead = "device_def_field_read";
        const string m_strCmdSupportLinkTable = "device_def_gate_command";
        const string m_strCmdSupportLinkTableForRead = "device_def_gate_command_read";
        const string m_strMetaFieldTable = "device_def_meta_field";

        /// <summary>
        /// Each flag records whether the matching child table has been filled for this definition;
        /// RegisterCommand clears both command flags after writing an alias directly to the
        /// database.
        /// </summary>
        bool m_bIsMessageFieldChildLoaded = false;
        bool m_bIsCmdSupportChildLoaded = false;
        bool m_bIsCmdSupportForReadLoaded = false;
        bool m_bIsMessageFieldChildForReadLoaded = false;
        bool m_bIsMetaFieldChildLoaded = false;
        /// <summary>
        /// A list over fields for this definition. Note that this list should not be initialized unless is
        /// is specified by any metafields. The reason for keeping this list uninitialized is that when saving
        /// meta fields, a check will be made if this list is null. If not, DeviceDefinition.MetaFields will have
        /// been called somewhere, which in turn will mark reset on rest(attach/create) on method save for true.
        /// This will cause a lot of unnecessary attach/create calls.
        /// </summary>
        IList<DeviceDefinitionMetaField> m_listMetaFields = null;                    

		/// <summary>
		/// Constructor.
		/// </summary>
        public DeviceDefinitionDAOSQL() : base(true)
		{
			// Only these four tables are registered here; the two read tables are added when first
			// filled.
			this.AddTable(m_strTableName);
			this.AddTable(m_strFieldLinkTable);
			this.AddTable(m_strCmdSupportLinkTable);
            this.AddTable(m_strMetaFieldTable);
        }

        protected override bool DisablePoolingOnDataSetAccess 
        {
	        get { return true; }
        }

		public virtual string DeviceName
		{
			get 
			{ 
				return this.GetString(m_strTableName, "device_name"); 
			}
			set 
			{ 
				this.SetString(m_strTableName, "device_name", value);
			}
		}

		public virtual string Description
		{
			get 
			{ 
				return this.GetString(m_strTableName, "description"); 
			}
			set 
			{ 
				this.SetString(m_strTableName, "description", value);
			}
		}

		public virtual int NamespaceId
		{
			get 
			{ 
				return this.GetInteger(m_strTableName, "msg_ns_id"); 
			}
			set 
			{ 
				this.SetInteger(m_strTableName, "msg_ns_id", value);
			}

        }

       /// <summary>
        /// Gets or sets the DeviceDefinitionMessageMapperTemplateID
        /// </summary>
        /// <value>The DeviceDefinitionMessageMapperTemplateID.</value>
        public virtual int DeviceMessageMapperTemplateID
        {
            get
            {
                return GetInteger("template_msg_field_dict_id");
            }
            set
            {
                SetIntegerNull("template_msg_field_dict_id", value);
            }
        }

		public virtual bool Upgradable
		{
			get 
			{ 
				return this.GetBool("upgradable"); 
			}
			set 
			{ 
				this.SetBool("upgradable", value);
			}
		}


        public virtual Guid Guid
        {
            get
            {
                string guid = GetString("guid");
                // A missing or empty stored value yields Guid.Empty, since new Guid() equals
                // Guid.Empty; a malformed string makes the Guid constructor throw FormatException.
                Guid retVal = new Guid();
                if (!String.IsNullOrEmpty(guid))
                {
                    retVal = new Guid(guid);
                }
                return retVal;
            }
            set
            {
                // Stored in Guid's default hyphenated text form, which GetByGuid in the reader
                // also embeds.
                SetString("guid", value.ToString());
            }
        }
        public virtual Guid TrackFilterSettingsGuid
        {
            get
            {
                string guid = GetString("track_filter_settings_guid");
                // Same rule as Guid: empty or missing text gives Guid.Empty.
                Guid retVal = Guid.Empty;
                if (!String.IsNullOrEmpty(guid))
                {
                    retVal = new Guid(guid);
                }
                return retVal;
            }
            set
            {
                SetString("track_filter_settings_guid", value.ToString());
            }
        }

        /// <summary>
        /// Gets the DeviceFieldProperties
        /// </summary>
        /// <value>The DeviceFieldProperties.</value>
        public virtual IEnumerable<DeviceFieldProperty> DeviceFieldProperties
        {
            get
            {
                // Because this is an iterator, the load runs when enumeration starts, not when the
                // property is read; m_LoadMessageFieldChild clears this flag, so the next
                // enumeration after it refetches.
                if (!m_bIsMessageFieldChildLoaded)
                {
                    m_LoadMessageFieldChildForRead();
                }
                // Each joined row carries the msg_field columns plus the link's save_changes_only
                // flag.
                foreach (DataRow r in DataSet.Tables[m_strFieldLinkTableForRead].Rows)
                {
                    yield return new DeviceFieldProperty(new MessageField(
                        GetInteger("msg_field_id", r),
                        GetInteger("msg_ns_id", r),
                        GetString("name", r),
                        GetString("description", r),
                        GetSystemType("type", r),
                        GetString("unit_name", r),
                        GetString("localization_key", r)),
                        GetBool("save_changes_only", r));
                }

            }
        }

        /// <summary>
        /// Gets the SupportedCommands
        /// </summary>
        /// <value>The SupportedCommands.</value>
        public virtual IEnumerable<DeviceDefinitionCommandProperty> SupportedCommands
        {
            get
            {
                // Refetched on every enumeration; no load flag is checked here.
                m_LoadCommandSupportForRead();
                foreach (DataRow r in DataSet.Tables[m_strCmdSupportLinkTableForRead].Rows)
                {
                    // The transport column holds a comma-separated list and is split back into an
                    // array, the inverse of how RegisterCommand stores it.
                    yield return new DeviceDefinitionCommandProperty(GetString("name", r), GetStringArrFromCommaSeparated("transport", r));
                }
            }
        }

        /// <summary>
        /// The MetaFields for this definition
        /// </summary>
        /// <value>The MetaFields.</value>
        public virtual IList<DeviceDefinitionMetaField> MetaFields
        {
            get
            {
                // m_LoadMetaFields leaves the field non-null, so callers get a list even though
                // the field starts null.
                m_LoadMetaFields();
                return m_listMetaFields;
            }
        }

        /// <summary>
        /// Ensures m_listMetaFields exists and that stored meta fields for this ID are fetched
        /// once. Add, Remove and Clear call it first and then set the list to null, so the next
        /// call rebuilds the list from the DataSet rows.
        /// </summary>
        private void m_LoadMetaFields() {
            if (m_listMetaFields == null) {
                m_listMetaFields = new List<DeviceDefinitionMetaField>();
                // When rows are already in the DataSet, the list is rebuilt from them, skipping
                // rows marked Deleted so removed fields disappear before the definition is saved.
                if (m_bIsMetaFieldChildLoaded) {
                    foreach (DataRow r in DataSet.Tables[m_strMetaFieldTable].Rows) {
                        if (r.RowState != DataRowState.Deleted)
                            m_listMetaFields.Add(new DeviceDefinitionMetaField(GetString("name", r), GetString("value_type", r),
                                GetString("value", r), System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }

            // First call for a stored definition (ID > 0): the list is cleared and rows for this
            // ID only are fetched. A new definition with ID 0 never queries and works only with
            // rows added in memory.
            if (!m_bIsMetaFieldChildLoaded && ID > 0) {
                m_listMetaFields.Clear();
                string strSQL = "SELECT * FROM " + m_strMetaFieldTable + " mf WHERE  mf.dev_def_id = " + this.ID;
                this.Fill(strSQL, m_strMetaFieldTable);
                m_bIsMetaFieldChildLoaded = true;
            }
        }

        protected override void OnLoaded(string strTableName) {
            // When the meta field table is filled, one list entry is appended per row;
            // m_LoadMetaFields clears the list just before its fill, so entries are not doubled.
            if (strTableName == m_strMetaFieldTable) {
                foreach (DataRow r in DataSet.Tables[m_strMetaFieldTable].Rows) {
                    m_listMetaFields.Add(new DeviceDefinitionMetaField(GetString("name", r), GetString("value_type", r),
                        GetString("value", r), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            base.OnLoaded(strTableName);
        }

        /// <summary>
        /// Adds the specified mefield to this device definition
        /// </summary>
        /// <param name="metaField">The new meta field.</param>
        public virtual void AddMetaField(DeviceDefinitionMetaField metaField) {
            if (metaField == null)
                throw new ArgumentNullException("metaField");

            // Stored fields are loaded first so an existing row with the same name is found and
            // updated rather than duplicated.
            m_LoadMetaFields();

            DataRow metaFieldRow = null;
            foreach (DataRow dr in DataSet.Tables[m_strMetaFieldTable].Rows) {
                // Names are compared with exact string equality, and only the first live match is
                // used.
                if (dr.RowState != DataRowState.Deleted && (GetString("name", dr) == metaField.Name)) {
                    metaFieldRow = dr;
                    break;
                }
            }

            bool shouldAdd = false;
            if (metaFieldRow == null) {
                metaFieldRow = DataSet.Tables[m_strMetaFieldTable].NewRow();
                shouldAdd = true;
            }

            // dev_def_id is written when it differs from ID, and always while ID is 0. For an
            // unsaved definition with ID 0 the row gets 0, which OnRowInserted later replaces with
            // the new ID.
            if (GetInteger("dev_def_id", metaFieldRow) != ID || ID == 0)
                SetInteger(metaFieldRow, "dev_def_id", ID);
            // Each column is set only when its value differs, so re-adding an identical field
            // makes no set call on an existing row.
            if (GetString("name", metaFieldRow) != metaField.Name)
                SetString(metaFieldRow, "name", metaField.Name);
            if (GetString("value_type", metaFieldRow) != metaField.TypeName)
                SetString(metaFieldRow, "value_type", metaField.TypeName);
            // The value is stored as text from ConvertToString and is parsed back with the
            // invariant culture when the list is rebuilt.
            string newValue = metaField.ConvertToString();
            if (GetString("value", metaFieldRow) != newValue)
                SetString(metaFieldRow, "value", newValue);

            // A new row joins the table only after all of its columns are set.
            if (shouldAdd)
                DataSet.Tables[m_strMetaFieldTable].Rows.Add(metaFieldRow);

            // Reset the MetaFields list so we reload it
            m_listMetaFields = null;
        }

        /// <summary>
        /// Removes the specified mefield from this device definition
        /// </summary>
        /// <param name="name">The meta field name.</param>
        public virtual void RemoveMetaField(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Loading first makes sure stored rows are present; an unknown name deletes nothing
            // and leaves the cached list as it is.
            m_LoadMetaFields();

            foreach (DataRow dr in DataSet.Tables[m_strMetaFieldTable].Rows) {
                if (dr.RowState != DataRowState.Deleted && GetString("name", dr) == name) {
                    dr.Delete();
                    // Reset the MetaFields list so we reload it
                    m_listMetaFields = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Clears all meta fields for this.
        /// </summary>
        public virtual void ClearMetaFields() {

            // Loading first brings the rows stored for this definition into the table, so they are
            // marked Deleted too and not only the in-memory ones.
            m_LoadMetaFields();

            // Delete on an Added row removes it from the collection, so the current rows are
            // enumerated from a copy.
            foreach (DataRow dr in DataSet.Tables[m_strMetaFieldTable].Select()) {
                dr.Delete();
            }

            // Reset the MetaFields list so we reload it
            m_listMetaFields = null;
        }

        /// <summary>
        /// Adds the message field entry.
        /// </summary>
        /// <param name="iFieldID">The message's ID</param>
        /// <param name="bDefaultSaveChangesOnly">if set to <c>true</c> only save this field on change</param>
        public virtual void AddMessageFieldEntry(int iFieldID, bool bDefaultSaveChangesOnly)
        {
            // The check uses the read-side flag set by m_LoadMessageFieldChild, so the link table
            // is fetched on the first add or remove only.
            if (!m_bIsMessageFieldChildForReadLoaded)
            {
                m_LoadMessageFieldChild();
            }
            DataRow drMessageFieldLink = null;
            foreach (DataRow dr in DataSet.Tables[m_strFieldLinkTable].Rows)
            {
                // A link counts as existing only if it is live and matches both the field and this
                // definition's ID, because the link table can hold rows of other definitions.
                if (dr.RowState != DataRowState.Deleted &&
                    GetInteger("msg_field_id", dr) == iFieldID &&
                    GetInteger("dev_def_id", dr) == ID)
                {
                    drMessageFieldLink = dr;
                    break;
                }
            }
            // An existing link is left untouched; bDefaultSaveChangesOnly applies only to a newly
            // created row.
            if (drMessageFieldLink == null)
            {
                drMessageFieldLink = DataSet.Tables[m_strFieldLinkTable].NewRow();
                SetInteger(drMessageFieldLink, "msg_field_id", iFieldID);
                SetInteger(drMessageFieldLink, "dev_def_id", ID);
                SetBool(drMessageFieldLink, "save_changes_only", bDefaultSaveChangesOnly);
                DataSet.Tables[m_strFieldLinkTable].Rows.Add(drMessageFieldLink);
            }
        }

        /// <summary>
        /// Removes the message field entry.
        /// </summary>
        /// <param name="iFieldID">The i field ID.</param>
        public void RemoveMessageFieldEntry(int iFieldID)
        {
            if (!m_bIsMessageFieldChildForReadLoaded)
            {
                m_LoadMessageFieldChild();
            }
            // Only the first live link for this field and ID is deleted; when nothing matches,
            // nothing happens.
            foreach (DataRow dr in DataSet.Tables[m_strFieldLinkTable].Rows)
            {
                if (dr.RowState != DataRowState.Deleted &&
                    GetInteger("msg_field_id", dr) == iFieldID &&
                    GetInteger("dev_def_id", dr) == ID)
                {
                    dr.Delete();
                    break;
                }
            }
        }

        /// <param name="iGateCmdID">The IG ate CMD ID.</param>
        /// <param name="arrTransports">The arr transports.</param>
        /// <param name="bDelete">if set to <c>true</c> [b delete].</param>
        public void RegisterCommand(int iGateCmdID, string[] arrTransports, bool bDelete) {
            // An alias of -1 leaves an existing registration's alias unchanged and stores 0,
            // meaning no alias, for a new one.
            RegisterCommand(iGateCmdID, arrTransports, -1, bDelete);
        }

        /// <param name="iGateCmdID">The IG ate CMD ID.</param>
        /// <param name="arrTransports">The arr transports.</param>
        /// <param name="iGateCmdAliasID">The IG ate CMD alias ID.</param>
        /// <param name="bDelete">if set to <c>true</c> [b delete].</param>
        public virtual void RegisterCommand(int iGateCmdID, string[] arrTransports, int iGateCmdAliasID, bool bDelete)
        {
            // A delete always reloads the link table first; the non-short-circuit | evaluates both
            // operands but gives the same result as ||.
            if (!m_bIsCmdSupportChildLoaded | bDelete)
            {
                m_LoadCommandSupportChild();
            }
            DataRow drCommand = null;
            DataTable dtSupportCmd = DataSet.Tables[m_strCmdSupportLinkTable];
            foreach (DataRow dr in dtSupportCmd.Rows)
            {
                // Matching is by command ID only, since the loaded rows are already limited to
                // this definition.
                if (dr.RowState != DataRowState.Deleted &&
                    GetInteger("gate_command_id", dr) == iGateCmdID)
                {
                    drCommand = dr;
                    if (bDelete)
                    {
                        drCommand.Delete();
                    }
                    break;
                }
            }
            if (!bDelete)
            {
                if (drCommand != null)
                {
                    // For an existing registration, a non-negative alias is written straight to
                    // the database with an UPDATE, bypassing the DataRow. Both command flags are
                    // then reset so the next load refetches. For example, alias 5 for command 12
                    // sets alias_id = 5 where gate_command_id = 12 and dev_def_id is this ID.
                    if (iGateCmdAliasID >= 0)
                    {
                        string sSQLFormat = "UPDATE {0} SET alias_id = {1} WHERE dev_def_id = {2} AND gate_command_id = {3}";
                        string sSQL = string.Format(sSQLFormat, m_strCmdSupportLinkTable, iGateCmdAliasID, ID, iGateCmdID);
                        ExecuteNonQuery(sSQL);
                        m_bIsCmdSupportChildLoaded = false;
                        m_bIsCmdSupportForReadLoaded = false;
                    }
                    // Otherwise, do nothing.
                }
                else
                {
                    drCommand = dtSupportCmd.NewRow();
                    SetInteger(drCommand, "gate_command_id", iGateCmdID);
                    SetInteger(drCommand, "dev_def_id", ID);
                    // Negative aliases are clamped, so -1 becomes 0, which GetCommandAliases
                    // treats as no alias.
                    SetInteger(drCommand, "alias_id", Math.Max(0, iGateCmdAliasID));
                    // Transports are stored comma-separated; an existing registration's transports
                    // are not changed by this method.
                    SetStringArrAsCommaSeparatedString(drCommand, "transport", arrTransports); 
                    dtSupportCmd.Rows.Add(drCommand);
                }
            }
        }

        /// <summary>
        /// Reloads the link table on each call and maps command ID to alias ID; rows (12, 5) and
        /// (13, 0) give {12: 5}.
        /// </summary>
        public IDictionary<int, int> GetCommandAliases() {
            m_LoadCommandSupportChild();
            Dictionary<int, int> dictRet = new Dictionary<int, int>();
            foreach (DataRow dr in DataSet.Tables[m_strCmdSupportLinkTable].Rows) {
                int iCmdID = GetInteger("gate_command_id", dr);
                int iAliasID = GetInteger("alias_id", dr);
                if (iAliasID > 0) { // We are only interested in alias. 0 = default == no alias
                    dictRet[iCmdID] = iAliasID;
                }
            }
            return dictRet;
        }

		public virtual void LoadByName(string strName)
		{
            // The name is escaped before it is embedded. Because of the inner join with
            // msg_namespace, a definition without a matching namespace row is reported as not
            // found.
            Fill(string.Format(
                "SELECT dd.* FROM device_def dd JOIN msg_namespace ns ON dd.msg_ns_id = ns.msg_ns_id WHERE dd.device_name = '{0}'", DAOBase.EscapeString(strName))
            );
            if (IsBaseEmpty)
            {
                throw new NotFoundException($"DeviceDefinition Name = {strName} was not found");
            }
        }

        /// <summary>
        /// A non-null scalar means at least one device_def row has this name.
        /// </summary>
        internal bool Exists(string strName) {
            return ExecuteScalar(string.Format("SELECT * FROM device_def WHERE device_name = '{0}'", DAOBase.EscapeString(strName))) != null;
        }
        
		/// <summary>
		/// Fills only the main row; child tables are loaded later on demand.
		/// </summary>
		public override void LoadByID(int iID)
		{
    		this.Fill(
				"SELECT * FROM " 
				+ m_strTableName 
				+ " WHERE dev_def_id = "
				+ iID
				);

    		if (this.IsBaseEmpty)
				throw new NotFoundException("ID: " + iID +" not found in device_def");
		}

        /// <summary>
        /// Looks the definition up by its escaped bo_type and throws NotFoundException when nothing
        /// matches.
        /// </summary>
        public void LoadByBO(string strTypeName)
        {
            this.Fill(
                "SELECT * FROM "
                + m_strTableName
                + " WHERE bo_type = '"
                + DAOBase.EscapeString(strTypeName)
                + "'"
                );

            if (this.IsBaseEmpty)
                throw new NotFoundException("bo_type: " + strTypeName + " not found in device_def");
        }
        
        /// <summary>
        /// Fills the link table from device_def_field with no filter by definition, which is why
        /// the add and remove lookups also compare dev_def_id. It also clears the field-read flag
        /// so DeviceFieldProperties refetches.
        /// </summary>
        private void m_LoadMessageFieldChild()
        {
            string strSQL = "SELECT * FROM device_def_field";
            this.Fill(strSQL, m_strFieldLinkTable);
            m_bIsMessageFieldChildLoaded = false;
            m_bIsMessageFieldChildForReadLoaded = true;
        }
        /// <summary>
        /// Joins device_def, device_def_field and msg_field for this ID into the read table.
        /// </summary>
        private void m_LoadMessageFieldChildForRead()
        {
            string strSQL = "SELECT mf.*, ddf.* FROM "
                + m_strTableName
                + " dd JOIN "
                + m_strFieldLinkTable
                + " ddf ON dd.dev_def_id = ddf.dev_def_id JOIN "
                + "msg_field mf  ON mf.msg_field_id = ddf.msg_field_id WHERE dd.dev_def_id = "
                + ID.ToString();
            if (DataSet.Tables[m_strFieldLinkTableForRead] == null)
                DataSet.Tables.Add(m_strFieldLinkTableForRead);
            Fill(strSQL, m_strFieldLinkTableForRead);

            m_bIsMessageFieldChildLoaded = true;
        }
        /// <summary>
        /// Fills only this definition's command links and marks them loaded.
        /// </summary>
        private void m_LoadCommandSupportChild()
        {
            string strSQL = "SELECT * FROM "
                + m_strCmdSupportLinkTable 
                + " WHERE dev_def_id = "
                + ID.ToString();
            Fill(strSQL, m_strCmdSupportLinkTable);

            m_bIsCmdSupportChildLoaded = true;
        }
        /// <summary>
        /// Joins gate_command so each read row carries the command name next to its transport list.
        /// </summary>
        private void m_LoadCommandSupportForRead()
        {
            string strSQL = "SELECT * FROM "
                + m_strTableName
                + " dd JOIN "
                + m_strCmdSupportLinkTable
                + " cmd ON cmd.dev_def_id = dd.dev_def_id"
                + " JOIN gate_command gc ON gc.gate_command_id = cmd.gate_command_id"
                + " WHERE dd.dev_def_id = "
                + ID;
            if (DataSet.Tables[m_strCmdSupportLinkTableForRead] == null)
                DataSet.Tables.Add(m_strCmdSupportLinkTableForRead);
            Fill(strSQL, m_strCmdSupportLinkTableForRead);

            m_bIsCmdSupportForReadLoaded = true;
        }

        /// <summary>
        /// OnRowInserted
        /// </summary>
        /// <param name="e">The <see cref="System.Data.Common.RowUpdatedEventArgs"/> instance containing the event data.</param>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            // Inserted field link rows skip the base handler entirely.
            if (e.Row.Table.TableName == m_strFieldLinkTable)
            {
            }
            else
            {
                base.OnRowInserted(e);
                // Once the definition row itself is inserted, meta field rows still in the Added
                // state get the current ID, replacing the 0 that AddMetaField wrote for an unsaved
                // definition.
                if (e.Row.Table.TableName == m_strTableName)
                {
                    foreach (DataRow dr in DataSet.Tables[m_strMetaFieldTable].Rows)
                    {
                        if (dr.RowState == DataRowState.Added)
                        {
                            SetInteger(dr, "dev_def_id", ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return true if this device definition should reset connected devices.
        /// </summary>
        /// <returns>True/false whether devices should be reset in clients.</returns>
        public bool ShouldResetDevices()
        {
            // True when the meta field table has any pending added, modified or deleted row,
            // because DataTable.GetChanges returns null when there are none; false when the table
            // is absent.
            if (DataSet.Tables.Contains(m_strMetaFieldTable)) {
                return DataSet.Tables[m_strMetaFieldTable].GetChanges() != null;
            }
            else {
                return false;
            }
        }
    }

    /// <summary>
    /// MSSQL variant with no own behaviour; every query comes from DeviceDefinitionReaderDAOSQL.
    /// </summary>
    public class DeviceDefinitionReaderDAOMSSQL : DeviceDefinitionReaderDAOSQL
    {
        public DeviceDefinitionReaderDAOMSSQL() { }
    }
    public class DeviceDefinitionReaderDAOMySQL : DeviceDefinitionReaderDAOSQL
    {
        public DeviceDefinitionReaderDAOMySQL() { }
    }

    /// <summary>
    /// Reader whose Load and Get methods only store a SELECT in m_strSQL; nothing runs until the
    /// base uses GetSqlCommand.
    /// </summary>
    public abstract class DeviceDefinitionReaderDAOSQL : TypeInstanceReaderDAOSQL
    {
        const string m_strTableName = "device_def";

        /// <summary>
        /// Starts empty, so one of the Load or Get methods must be called before GetSqlCommand is
        /// used; the last call wins.
        /// </summary>
        string m_strSQL = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceDefinitionReaderDAOSQL() { }


        /// <summary>
        /// Unlike most loaders here, GetByID and GetByGuid do not filter on lt.deleted, so deleted
        /// types are still returned.
        /// </summary>
        public virtual void GetByID(int iDeviceDefinitionID)
        {
            m_strSQL = "SELECT * FROM loadable_type lt JOIN device_def dd ON dd.type_id = lt.type_id "
                + "WHERE dd.dev_def_id = " + iDeviceDefinitionID;
        }

        public void GetByGuid(Guid guid)
        {
            m_strSQL = "SELECT * FROM loadable_type lt JOIN device_def dd ON dd.type_id = lt.type_id "
                + "WHERE dd.guid = '" + guid + "'";
        }

        public virtual void LoadByNameAndNamespace(string strName, string strNamespaceName)
        {
            // Both names are escaped, and only non-deleted types match.
            m_strSQL = "SELECT * FROM loadable_type lt JOIN device_def dd ON dd.type_id = lt.type_id "
                + " JOIN msg_namespace ns ON ns.msg_ns_id = dd.msg_ns_id"
                + " WHERE ns.name = '" + EscapeString(strNamespaceName) + "'"
                + " AND dd.device_name = '" + EscapeString(strName) + "' "
                + " AND lt.deleted = 0 ";
        }

        public virtual void LoadByProtocol(string strProtocol)
        {
            // A null protocol throws ArgumentException; any other value is escaped and compared to
            // p.protocol_id as quoted text.
            if (strProtocol == null)
            {
                throw new ArgumentException("LoadByProtocol() ProtocolID may not be null");
            }
            
            m_strSQL = "SELECT lt.*, dd.* FROM loadable_type lt JOIN device_def dd ON dd.type_id = lt.type_id"
                + " JOIN msg_namespace ns ON ns.msg_ns_id = dd.msg_ns_id "
                + " JOIN protocol p ON p.protocol_id = ns.protocol_id "
                + " WHERE p.protocol_id = '" + EscapeString(strProtocol) + "' "
                + " AND lt.deleted = 0 "
                + " ORDER BY dd.device_name";
        }

        public virtual void LoadAll()
        {
            m_strSQL = "SELECT * FROM loadable_type lt JOIN device_def dd ON dd.type_id = lt.type_id "
                + " WHERE lt.deleted = 0 "
                + " ORDER BY dd.device_name ";
        }

        public virtual void LoadAllForProtocols()
        {
            // The joins are inner, so only definitions whose namespace links to a protocol row are
            // returned.
            m_strSQL = "SELECT lt.*, dd.* FROM loadable_type lt JOIN device_def dd ON dd.type_id = lt.type_id"
                + " JOIN msg_namespace ns ON ns.msg_ns_id = dd.msg_ns_id "
                + " JOIN protocol p ON p.protocol_id = ns.protocol_id "
                + " WHERE lt.deleted = 0 "
                + " ORDER BY dd.device_name, dd.dev_def_id";
        }

        public virtual void LoadByMessageFieldDictionaries(int[] iMessageFieldDictionaryIDs)
        {
            // A definition linked to several of the listed dictionaries appears once per link,
            // ordered by device name and then by dictionary name.
            m_strSQL = "SELECT lt.*, dd.* FROM loadable_type lt"
                + " JOIN device_def dd ON dd.type_id = lt.type_id"
                + " JOIN device_def_msg_field_dictionary ddmf ON dd.dev_def_id = ddmf.dev_def_id"
                + " JOIN msg_field_dictionary mf ON mf.msg_field_dict_id = ddmf.msg_field_dict_id"
                + " WHERE mf.msg_field_dict_id IN " + DAOBase.BuildWhereInSQLString(iMessageFieldDictionaryIDs)
                + " AND lt.deleted = 0 "
                + " ORDER BY dd.device_name, mf.name"; 
        }

        /// <param name="strType"></param>
        public virtual void LoadByType(string strType)
        {
            m_strSQL = "SELECT * FROM loadable_type lt"
                + " JOIN device_def dd ON dd.type_id = lt.type_id"
                + " WHERE lt.type_name = '" + EscapeString(strType) + "' "
                + " AND lt.deleted = 0 "
                + " ORDER BY dd.device_name";
        }

        /// <param name="arrTypes"></param>
        public virtual void LoadByTypes(string[] arrTypes)
        {
            // Builds the IN list that lt.type_name is matched against.
            string sql = DAOBase.BuildWhereInSQLString(arrTypes);
            m_strSQL = "SELECT * FROM loadable_type lt"
                + " JOIN device_def dd ON dd.type_id = lt.type_id"
                + " WHERE lt.type_name IN " + sql
                + " AND lt.deleted = 0 "
                + " ORDER BY dd.device_name";
        }

        /// <summary>
        /// Returns whatever the last Load or Get call stored; no query is built here.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
