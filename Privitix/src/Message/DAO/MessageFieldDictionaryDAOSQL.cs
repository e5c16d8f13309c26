/*
 * Keeps one message field dictionary row, read from msg_field_dictionary, in an ADO.NET DataSet
 * along with its entries, scripts and trip definitions, which sit in three child tables. Each
 * child kind is loaded on demand in two ways. One is a plain copy of its table, which the Add,
 * Remove and Clear methods edit. The other is a read-only join with msg_field, which the bag
 * properties turn into MessageFieldDictionaryEntry, MessageFieldDictionaryScript and
 * MessageFieldDictionaryTripDefinition objects. Six flags record which copies are already filled,
 * so each is queried at most once until Update clears the join flags.
 */
using Privitix.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Privitix.Message.DAO
{
    /// <summary>
    /// Represents a MessageFieldDictionary SQL based R and W access to the database.
    /// </summary>
    public  abstract class MessageFieldDictionaryDAOSQL : DAOItem
    {
        /// <summary>
        /// Name of the dictionary table, passed to the base constructor, read and written by Name,
        /// Description and GroupId, and used as the parent table of every child relation.
        /// </summary>
        protected const string m_strTableName = "msg_field_dictionary";
        protected const string m_strFieldTable = "msg_field";
        protected const string m_strEntryTableName = "msg_field_dictionary_entry";
        protected const string m_strFieldScriptTableName = "msg_field_dictionary_script";
        protected const string m_strFieldTripDefinitionTableName = "msg_field_dictionary_trip_definition";
        /// <summary>
        /// These three names exist only in the DataSet: each holds the result of a join query
        /// rather than a copy of a database table, and only the bag properties read them.
        /// </summary>
        protected const string m_strEntryJoinedTableName = "joined_entry_table";
        protected const string m_strScriptJoinedTableName = "joined_script_table";
        protected const string m_strTripDefinitionJoinedTableName = "joined_trip_definition_table";
        /// <summary>
        /// Set once a plain child table has been filled for editing; nothing in this class sets
        /// them back, so later Add, Remove and Clear calls keep working on the rows already in the
        /// DataSet.
        /// </summary>
        bool m_bIsChildTableLoadedFieldEntries = false;
        bool m_bIsChildTableLoadedFieldScripts = false;
        bool m_bIsChildTableLoadedFieldTripDefinition = false;
        /// <summary>
        /// Set once a join table has been filled for reading; Update clears these three so that the
        /// next read queries the database again.
        /// </summary>
        bool m_bIsChildJoinedTableLoadedFieldEntries = false;
        bool m_bIsChildJoinedTableLoadedFieldScripts = false;
        bool m_bIsChildJoinedTableLoadedFieldTripDefinitions = false;

        /// <summary>
        /// The base class gets the dictionary table name, which LoadByID fills and the child
        /// relations use as their parent.
        /// </summary>
        public MessageFieldDictionaryDAOSQL()
            : base(m_strTableName)
        { }

        /// <summary>
        /// Name, Description and GroupId read and write columns of the dictionary row through base
        /// class helpers keyed by table name; Name is also copied into every script bag.
        /// </summary>
        internal virtual string Name
        {
            get { return GetString(m_strTableName, "name"); }
            set { SetString(m_strTableName, "name", value); }
        }

        internal virtual string Description
        {
            get { return GetString(m_strTableName, "description"); }
            set { SetString(m_strTableName, "description", value); }
        }

        internal virtual int GroupId
        {
            get { return GetInteger(m_strTableName, "group_id"); }
            set { SetInteger(m_strTableName, "group_id", value); }
        }

        /// <summary>
        /// The entry rows are loaded first if needed, since only rows present in the DataSet can be
        /// marked for deletion.
        /// </summary>
        internal virtual void ClearFieldEntries()
        {
            if (!m_bIsChildTableLoadedFieldEntries) m_LoadDictionaryEntriesForAdding();

            // Delete marks stored rows but takes added rows out at once, so a copy of the rows is
            // enumerated.
            foreach (DataRow dr in DataSet.Tables[m_strEntryTableName].Select())
                dr.Delete();
        }

        /// <summary>
        /// Marks the entry row whose entry_id equals iEntryId for deletion; an id with no row
        /// changes nothing.
        /// </summary>
        internal virtual void RemoveFieldEntry(int iEntryId)
        {
            if (!m_bIsChildTableLoadedFieldEntries) m_LoadDictionaryEntriesForAdding();

            foreach (DataRow dr in DataSet.Tables[m_strEntryTableName].Rows)
            {
                // Deleted rows are skipped because reading the current values of a deleted row
                // throws.
                if (dr.RowState != DataRowState.Deleted)
                    if (GetInteger("entry_id", dr) == iEntryId)
                        dr.Delete();
            }
        }

        /// <summary>
        /// Works like ClearFieldEntries on the script table: every row held for this dictionary is
        /// marked deleted, or dropped if it was added after loading.
        /// </summary>
        internal virtual void ClearScripts()
        {
            if (!m_bIsChildTableLoadedFieldScripts) m_LoadDictionaryScriptsForAdding();

            foreach (DataRow dr in DataSet.Tables[m_strFieldScriptTableName].Select())
                dr.Delete();
        }

        /// <summary>
        /// This overload removes by script_id, while the overload taking a bag removes by output
        /// field; deleted rows are skipped as in RemoveFieldEntry.
        /// </summary>
        internal virtual void RemoveScript(int iScriptId)
        {
            if (!m_bIsChildTableLoadedFieldScripts) m_LoadDictionaryScriptsForAdding();

            foreach (DataRow dr in DataSet.Tables[m_strFieldScriptTableName].Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                    if (GetInteger("script_id", dr) == iScriptId)
                        dr.Delete();
            }
        }

        /// <summary>
        /// Marks every trip definition row held for this dictionary as deleted, loading the stored
        /// rows first if needed.
        /// </summary>
        internal virtual void ClearTripDefinitions()
        {
            if (!m_bIsChildTableLoadedFieldTripDefinition) m_LoadDictionaryTripDefinitionForAdding();

            foreach (DataRow dr in DataSet.Tables[m_strFieldTripDefinitionTableName].Select())
                dr.Delete();
        }

        /// <summary>
        /// Appends a new entry row on every call, with no check for a matching row, unlike
        /// AddScript and AddTripDefinition. The dictionary row is added to its table first, because
        /// the relation made by the loader only accepts child rows whose parent is present.
        /// </summary>
        internal virtual void AddFieldEntry(MessageFieldDictionaryEntry dataBag)
        {
            if (IsBaseEmpty)
                BaseTable.Rows.Add(BaseDataRow);

            if (!m_bIsChildTableLoadedFieldEntries) m_LoadDictionaryEntriesForAdding();
            // The new row takes the next negative entry_id from the auto-increment key set up by
            // the loader.
            DataRow dr = DataSet.Tables[m_strEntryTableName].NewRow();

            SetInteger(dr, "in_msg_field_id", dataBag.InMessageField.ID);
            SetInteger(dr, "out_msg_field_id", dataBag.OutMessageField.ID);
            // ID is this dictionary's id, which links the row to the dictionary row through the
            // relation.
            SetInteger(dr, "msg_field_dict_id", ID);

            // A multiplicator is stored either as a number or as formula text, never both. For
            // "0.25" the row gets 0.25 and a null formula. For text that does not parse, such as
            // "x / 10", it gets 0 and the text. The invariant culture makes the dot the decimal
            // separator whatever the machine culture.
            double val;
            // if multiplicator is a double
            if (double.TryParse(dataBag.Multiplicator, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out val))
            {
                SetDouble(dr, "multiplicator", val);
                SetString(dr, "multiplicator_formula", null);
            }
            else
            {
                SetDouble(dr, "multiplicator", 0);
                SetString(dr, "multiplicator_formula", dataBag.Multiplicator);
            }

            SetDouble(dr, "constant", dataBag.Constant);
            SetBool(dr, "enabled", dataBag.Enabled);
            SetBool(dr, "save_changes_only", dataBag.SaveChangesOnly);

            // Adding the row to the table is where the relation's constraint is checked, so a
            // missing dictionary row fails here.
            DataSet.Tables[m_strEntryTableName].Rows.Add(dr);
        }

        /// <summary>
        /// Through this method a dictionary gets at most one script per output field. A live row
        /// with the same out_msg_field_id and msg_field_dict_id has its script text replaced;
        /// otherwise a new row is added.
        /// </summary>
        internal virtual void AddScript(MessageFieldDictionaryScript dataBag)
        {
            if (IsBaseEmpty)
                BaseTable.Rows.Add(BaseDataRow);

            if (!m_bIsChildTableLoadedFieldScripts) m_LoadDictionaryScriptsForAdding();

            bool bFound = false;
			foreach (DataRow dr in DataSet.Tables[m_strFieldScriptTableName].Rows)
            {
                // Deleted rows are skipped before their columns are read, and the loop stops at
                // the first match.
                if (dr.RowState != DataRowState.Deleted)
                if ((int)dr["out_msg_field_id"] == dataBag.OutMessageField.ID && (int)dr["msg_field_dict_id"] == ID)
                {
                    dr["script"] = dataBag.Script;
                   
                    //This is to avoid "ghost-entries"
                    bFound = true;
                    break;
                }
            }
            // Only reached with no live matching row; the new row takes a negative script_id from
            // the auto-increment key.
            if (!bFound)
            {
                DataRow dr = DataSet.Tables[m_strFieldScriptTableName].NewRow();
                SetInteger(dr, "out_msg_field_id", dataBag.OutMessageField.ID);
                SetInteger(dr, "msg_field_dict_id", ID);
                SetString(dr, "script", dataBag.Script);
                DataSet.Tables[m_strFieldScriptTableName].Rows.Add(dr);
            }
        }

        /// <summary>
        /// Adds or updates one trip definition. The first live row that matches is updated in
        /// place: a GpsMovement row of this dictionary matches any bag, whatever the bag's type,
        /// and any other row matches when the bag has an output field with the same id. With no
        /// match a new row is added.
        /// </summary>
        internal virtual void AddTripDefinition(MessageFieldDictionaryTripDefinition dataBag)
        {
            if (IsBaseEmpty)
                BaseTable.Rows.Add(BaseDataRow);

            if (!m_bIsChildTableLoadedFieldTripDefinition) m_LoadDictionaryTripDefinitionForAdding();

            DataRow findRow = null;
            // Rows are checked in table order. For example, if a GpsMovement row comes before a
            // row on field 7 and the bag is for field 7, the GpsMovement row is the one
            // overwritten. The DBNull test comes before the cast because rows added without an
            // output field may hold no out_msg_field_id.
            foreach (DataRow dr in DataSet.Tables[m_strFieldTripDefinitionTableName].Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                // One GPS movement per dict id is enough
                else if ((string)dr["trip_definition_type"] == TripDefinitionType.GpsMovement.ToString())
                {
                    if ((int)dr["msg_field_dict_id"] == ID)
                    {
                        findRow = dr;
                        break;
                    }
                }
                // All other trip_definition have to be one or derived from one message_field
                else if (dataBag.OutMessageField.HasValue && dr["out_msg_field_id"] != DBNull.Value && (int)dr["out_msg_field_id"] == dataBag.OutMessageField.Value.ID && (int)dr["msg_field_dict_id"] == ID)
                {
                    findRow = dr;
                    break;
                }
            }

            // if there are no rows found to add or update we create a new.
            if (findRow == null)
            {
                DataRow dr = DataSet.Tables[m_strFieldTripDefinitionTableName].NewRow();
                // out_msg_field_id is set only when the bag has an output field; otherwise the
                // column is left unset.
                if (dataBag.OutMessageField != null)
                    SetInteger(dr, "out_msg_field_id", dataBag.OutMessageField.Value.ID);
                SetInteger(dr, "msg_field_dict_id", ID);
                SetString(dr, "trip_definition_type", dataBag.Type.ToString());
                SetBool(dr, "extended_idle", dataBag.ExtendedIdle);
                SetInteger(dr, "min_idle_time", dataBag.MinimumIdleTime);
                DataSet.Tables[m_strFieldTripDefinitionTableName].Rows.Add(dr);
            }
            // otherwise we just update the found value
            else
            {
                // msg_field_dict_id is kept, and an existing out_msg_field_id stays when the bag
                // has none; the type, idle flag and minimum idle time are always replaced.
                if (dataBag.OutMessageField != null)
                    SetInteger(findRow, "out_msg_field_id", dataBag.OutMessageField.Value.ID);
                SetString(findRow, "trip_definition_type", dataBag.Type.ToString());
                SetBool(findRow, "extended_idle", dataBag.ExtendedIdle);
                SetInteger(findRow, "min_idle_time", dataBag.MinimumIdleTime);
            }
        }

        /// <summary>
        /// Deletes the first live script row for the bag's output field in this dictionary; with no
        /// such row nothing changes.
        /// </summary>
        internal virtual void RemoveScript(MessageFieldDictionaryScript dataBag)
        {
            if (IsBaseEmpty)
                BaseTable.Rows.Add(BaseDataRow);

            if (!m_bIsChildTableLoadedFieldScripts) m_LoadDictionaryScriptsForAdding();

            // -1 stands for no match, since row indexes start at 0.
            int toRemove = -1;

            for (int i = 0; i < DataSet.Tables[m_strFieldScriptTableName].Rows.Count; i++)
            {
                DataRow dr = DataSet.Tables[m_strFieldScriptTableName].Rows[i];
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                if ((int)dr["out_msg_field_id"] == dataBag.OutMessageField.ID && (int)dr["msg_field_dict_id"] == ID)
                {
                    toRemove = i;
                    break;
                }
            }

            if (toRemove != -1)
            {
                // Delete marks the row deleted, so Update issues a delete for a row that already
                // exists in the database.
                DataSet.Tables[m_strFieldScriptTableName].Rows[toRemove].Delete();
            }
        }

        /// <summary>
        /// Deletes the first live row for the bag's output field in this dictionary.
        /// </summary>
        internal virtual void RemoveTripDefinition(MessageFieldDictionaryTripDefinition dataBag)
        {
            if (IsBaseEmpty)
                BaseTable.Rows.Add(BaseDataRow);

            if (!m_bIsChildTableLoadedFieldTripDefinition) m_LoadDictionaryTripDefinitionForAdding();

            int toRemove = -1;

            for (int i = 0; i < DataSet.Tables[m_strFieldTripDefinitionTableName].Rows.Count; i++)
            {

                // The check sits inside the loop, so a bag without an output field matches nothing
                // and removes nothing, including a GpsMovement row stored without a field.
                if (dataBag.OutMessageField.HasValue)
                {
                    DataRow dr = DataSet.Tables[m_strFieldTripDefinitionTableName].Rows[i];
                    if (dr.RowState != DataRowState.Deleted)
                        if ((int)dr["out_msg_field_id"] == dataBag.OutMessageField.Value.ID && (int)dr["msg_field_dict_id"] == ID)
                    {
                        toRemove = i;
                        break;
                    }
                }
            }

            if (toRemove != -1)
            {
                DataSet.Tables[m_strFieldTripDefinitionTableName].Rows[toRemove].Delete();
            }
        }

        /// <summary>
        /// Entries come from the join table, not from the table AddFieldEntry edits. Rows added or
        /// deleted after the join was loaded appear only after Update clears the flag and the join
        /// is read again. Because this is an iterator, the load runs on the first MoveNext, not
        /// when the property is read.
        /// </summary>
        internal virtual IEnumerable<MessageFieldDictionaryEntry> FieldEntryBags
        {
            get
            {
                if (!m_bIsChildJoinedTableLoadedFieldEntries) m_LoadDictionaryEntries();
                foreach (DataRow dr in DataSet.Tables[m_strEntryJoinedTableName].Rows)
                    yield return m_CreateBagFieldEntries(dr);
            }
        }

        /// <summary>
        /// Works like FieldEntryBags over the script join, which also selects the output field's
        /// kind and name localization key.
        /// </summary>
        internal virtual IEnumerable<MessageFieldDictionaryScript> ScriptBags
        {
            get
            {
                if (!m_bIsChildJoinedTableLoadedFieldScripts) m_LoadDictionaryScripts();
                foreach (DataRow dr in DataSet.Tables[m_strScriptJoinedTableName].Rows)
                    yield return m_CreateBagFieldScripts(dr);
            }
        }

        /// <summary>
        /// Returns a bag for the first row of the trip definition join only and ignores any further
        /// rows; an empty result throws NotFoundException. This getter is not an iterator, so it
        /// loads at once.
        /// </summary>
        internal virtual MessageFieldDictionaryTripDefinition TripDefinitionsBags
        {
            get
            {
                if (!m_bIsChildJoinedTableLoadedFieldTripDefinitions) m_LoadDictionaryTripDefinition();
                foreach (DataRow dr in DataSet.Tables[m_strTripDefinitionJoinedTableName].Rows)
                    return m_CreateBagFieldTripDefinitions(dr);
				throw new NotFoundException("A trip Definition was not found for this device");
            }
        }

        /// <summary>
        /// Builds an entry bag from one row of the entry join; the column names read here must
        /// match the in_ and ou_ aliases chosen in m_LoadDictionaryEntries.
        /// </summary>
        private MessageFieldDictionaryEntry m_CreateBagFieldEntries(DataRow dr)
        {
            int InMessageFieldID = GetInteger("in_msg_field_id", dr);
            int InNamespaceID = GetInteger("in_msg_ns_id", dr);
            string InName = GetString("in_name", dr);
            string InDescription = GetString("in_description", dr);
            Type InType = GetSystemType("in_type", dr);
            string InUnitName = GetString("in_unit_name", dr);
            string InLocalizationKey = GetString("in_localization_key", dr);

            MessageField InMessageField = new MessageField(InMessageFieldID, InNamespaceID, InName, InDescription, InType, InUnitName, InLocalizationKey);

            int OutMessageFieldID = GetInteger("ou_msg_field_id", dr);
            int OutNamespaceID = GetInteger("ou_msg_ns_id", dr);
            string OutName = GetString("ou_name", dr);
            string OuDescription = GetString("ou_description", dr);
            Type OutType = GetSystemType("ou_type", dr);
            string OutUnitName = GetString("ou_unit_name", dr);
            string OutLocalizationKey = GetString("ou_localization_key", dr);

            MessageField OutMessageField = new MessageField(OutMessageFieldID, OutNamespaceID, OutName, OuDescription, OutType, OutUnitName, OutLocalizationKey);

            int iEntryId = GetInteger("entry_id", dr);
            string strformula = GetString("multiplicator_formula", dr);
            // A null formula means the multiplicator was stored as a number, so it is turned back
            // into invariant text: 0.25 becomes "0.25", the same form AddFieldEntry parses.
            if (strformula == null) strformula = GetDouble("multiplicator", dr).ToString(NumberFormatInfo.InvariantInfo);
            double Constant = GetDouble("constant", dr);
            bool bEnabled = GetBool("enabled", dr);
            bool bSaveWithPos = GetBool("save_with_pos", dr);
            bool bSaveChangesOnly = GetBool("save_changes_only", dr);

            MessageFieldDictionaryEntry dataBagFieldEntry = new MessageFieldDictionaryEntry(iEntryId, GetInteger("msg_field_dict_id", dr), InMessageField, OutMessageField, strformula, Constant, bEnabled, bSaveWithPos, bSaveChangesOnly);

            return dataBagFieldEntry;
        }

        /// <summary>
        /// Uses the longer MessageField constructor because the script join also selects kind and
        /// name_localization_key. The bag gets the dictionary's Name from the dictionary row, not
        /// from a column of the joined row.
        /// </summary>
        private MessageFieldDictionaryScript m_CreateBagFieldScripts(DataRow dr)
        {
            int OutMessageFieldID = GetInteger("ou_msg_field_id", dr);
            int OutNamespaceID = GetInteger("ou_msg_ns_id", dr);
            string OutName = GetString("ou_name", dr);
            string OuDescription = GetString("ou_description", dr);
            Type OutType = GetSystemType("ou_type", dr);
            string OutUnitName = GetString("ou_unit_name", dr);
            string OutLocalizationKey = GetString("ou_localization_key", dr);
            string OutKind = GetString("ou_kind", dr);
            string OutNameLocalizationKey = GetString("ou_name_localization_key", dr);
            MessageField OutMessageField = new MessageField(OutMessageFieldID, OutNamespaceID, OutName, OuDescription, OutType, OutUnitName, OutLocalizationKey, OutKind, OutNameLocalizationKey);

            string strScript = GetString("script", dr);
            int iScriptId = GetInteger("script_id", dr);
            return new MessageFieldDictionaryScript(iScriptId, GetInteger("msg_field_dict_id", dr), Name, OutMessageField, strScript);
        }

        /// <summary>
        /// The trip definition join is a LEFT JOIN, so a definition without an output field still
        /// yields a row, with its ou_ columns empty.
        /// </summary>
        private MessageFieldDictionaryTripDefinition m_CreateBagFieldTripDefinitions(DataRow dr)
        {
            int OutMessageFieldID = GetInteger("ou_msg_field_id", dr);
            int OutNamespaceID = GetInteger("ou_msg_ns_id", dr);
            string OutName = GetString("ou_name", dr);
            string OuDescription = GetString("ou_description", dr);
            Type OutType = GetSystemType("ou_type", dr);
            string OutUnitName = GetString("ou_unit_name", dr);
            string OutLocalizationKey = GetString("ou_localization_key", dr);
            MessageField OutMessageField = new MessageField(OutMessageFieldID, OutNamespaceID, OutName, OuDescription, OutType, OutUnitName, OutLocalizationKey);

            string strTripDefinitionType = GetString("trip_definition_type", dr);
            // AddTripDefinition stores the type as the enum member's name, so Enum.Parse turns it
            // back; a name that is not a TripDefinitionType member makes Enum.Parse throw
            // ArgumentException.
            TripDefinitionType tripDef = (TripDefinitionType)Enum.Parse(typeof(TripDefinitionType), strTripDefinitionType);
            int iTripDefinitionDictId = GetInteger("trip_definition_id", dr);
            bool bExtendedIdle = GetBool("extended_idle", dr);
            int iMinIdleTime = GetInteger("min_idle_time", dr);

            MessageFieldDictionaryTripDefinition dataBagTripDefinition = new MessageFieldDictionaryTripDefinition(iTripDefinitionDictId, GetInteger("msg_field_dict_id", dr), OutMessageField, tripDef, bExtendedIdle, iMinIdleTime);

            return dataBagTripDefinition;

        }

        /// <summary>
        /// Fills the dictionary table with the row whose msg_field_dict_id is iID; this is the row
        /// the properties read and the parent the child relations point to.
        /// </summary>
        public override void LoadByID(int iID)
        {
            // Load from persistent data to base
            string strSQL = "SELECT * FROM " + m_strTableName + " WHERE msg_field_dict_id = " + iID;
            Fill(strSQL, m_strTableName);
        }

        /// <summary>
        /// Prepares the entry table for editing. On first use it creates the table, makes entry_id
        /// count down from -1 so new rows get -1, -2, -3, apart from stored keys as long as those
        /// are positive, and relates the table to the dictionary table. It then fills the table
        /// with the stored entries of this dictionary.
        /// </summary>
        void m_LoadDictionaryEntriesForAdding()
        {
            if (DataSet.Tables[m_strEntryTableName] == null)
            {
                AddTable(m_strEntryTableName);

                DataColumn dcKey = DataSet.Tables[m_strEntryTableName].Columns["entry_id"];
                dcKey.AutoIncrement = true;
                dcKey.AutoIncrementSeed = -1;
                dcKey.AutoIncrementStep = -1;
                // The dictionary table must already be in the DataSet for this relation to be
                // built, and the relation then requires each entry's msg_field_dict_id to exist
                // there.
                DataSet.Relations.Add("entry_rel",
                                       DataSet.Tables[m_strTableName].Columns["msg_field_dict_id"],
                                       DataSet.Tables[m_strEntryTableName].Columns["msg_field_dict_id"]);
            }

            // Load from persistent data to base
            string strInnerJoin = "SELECT * FROM " + m_strEntryTableName + " WHERE " + m_strEntryTableName + ".msg_field_dict_id = " + ID;

            // The flag is set after the fill, so a failing query leaves it false and the next call
            // tries again.
            Fill(strInnerJoin, m_strEntryTableName);
            m_bIsChildTableLoadedFieldEntries = true;
        }

        /// <summary>
        /// Same steps as m_LoadDictionaryEntriesForAdding for the script table, with script_id as
        /// the count-down key.
        /// </summary>
        void m_LoadDictionaryScriptsForAdding()
        {
            if (DataSet.Tables[m_strFieldScriptTableName] == null)
            {
                AddTable(m_strFieldScriptTableName);

                DataColumn dcKey = DataSet.Tables[m_strFieldScriptTableName].Columns["script_id"];
                dcKey.AutoIncrement = true;
                dcKey.AutoIncrementSeed = -1;
                dcKey.AutoIncrementStep = -1;
                DataSet.Relations.Add("dict_script_rel",
                                       DataSet.Tables[m_strTableName].Columns["msg_field_dict_id"],
                                       DataSet.Tables[m_strFieldScriptTableName].Columns["msg_field_dict_id"]);
            }

            // Load from persistent data to base
            string strInnerJoin = "SELECT * FROM " + m_strFieldScriptTableName + " WHERE " + m_strFieldScriptTableName + ".msg_field_dict_id = " + ID;

            Fill(strInnerJoin, m_strFieldScriptTableName);
            m_bIsChildTableLoadedFieldScripts = true;
        }

        /// <summary>
        /// Same steps for the trip definition table, with trip_definition_id as the count-down key
        /// and the relation named trip_definition_rel.
        /// </summary>
        void m_LoadDictionaryTripDefinitionForAdding()
        {
            if (DataSet.Tables[m_strFieldTripDefinitionTableName] == null)
            {
                AddTable(m_strFieldTripDefinitionTableName);

                DataColumn dcKey = DataSet.Tables[m_strFieldTripDefinitionTableName].Columns["trip_definition_id"];
                dcKey.AutoIncrement = true;
                dcKey.AutoIncrementSeed = -1;
                dcKey.AutoIncrementStep = -1;
                DataSet.Relations.Add("trip_definition_rel",
                                       DataSet.Tables[m_strTableName].Columns["msg_field_dict_id"],
                                       DataSet.Tables[m_strFieldTripDefinitionTableName].Columns["msg_field_dict_id"]);
            }

            // Load from persistent data to base
            string strInnerJoin = "SELECT * FROM " + m_strFieldTripDefinitionTableName + " WHERE " + m_strFieldTripDefinitionTableName + ".msg_field_dict_id = " + ID;

            Fill(strInnerJoin, m_strFieldTripDefinitionTableName);
            m_bIsChildTableLoadedFieldTripDefinition = true;
        }

        /// <summary>
        /// Loads the entries joined twice with msg_field, once for the input field and once for the
        /// output field, into the join table FieldEntryBags reads. If the plain entry table and its
        /// relation are missing they are created here too, but that table is not filled here. The
        /// INNER JOINs drop any entry whose input or output field has no msg_field row.
        /// </summary>
        void m_LoadDictionaryEntries()
        {
            if (DataSet.Tables[m_strEntryTableName] == null)
            {
                AddTable(m_strEntryTableName);

                DataColumn dcKey = DataSet.Tables[m_strEntryTableName].Columns["entry_id"];
                dcKey.AutoIncrement = true;
                dcKey.AutoIncrementSeed = -1;
                dcKey.AutoIncrementStep = -1;
                DataSet.Relations.Add("entry_rel",
                                       DataSet.Tables[m_strTableName].Columns["msg_field_dict_id"],
                                       DataSet.Tables[m_strEntryTableName].Columns["msg_field_dict_id"]);
            }

            // Load from persistent data to base
            string strInnerJoin = "SELECT " 
                                    + m_strEntryTableName + ".entry_id, "
                                    + m_strEntryTableName + ".multiplicator, "
                                    + m_strEntryTableName + ".multiplicator_formula, "
                                    + m_strEntryTableName + ".constant, "
                                    + m_strEntryTableName + ".msg_field_dict_id, "
                                    + m_strEntryTableName + ".enabled, "
                                    + m_strEntryTableName + ".save_with_pos, "
                                    + m_strEntryTableName + ".save_changes_only, "
                                    + "mf_in.msg_field_id 	AS in_msg_field_id, "
                                    + "mf_in.msg_ns_id 		AS in_msg_ns_id, "
                                    + "mf_in.type 			AS in_type, "
                                    + "mf_in.name			AS in_name, "
                                    + "mf_in.description	AS in_description, " 
                                    + "mf_in.unit_name		AS in_unit_name, " 
                                    + "mf_in.localization_key	AS in_localization_key,"

                                    + "mf_ou.msg_field_id 	AS ou_msg_field_id, "
                                    + "mf_ou.msg_ns_id 		AS ou_msg_ns_id, "
                                    + "mf_ou.type 			AS ou_type, "
                                    + "mf_ou.name			AS ou_name, "
                                    + "mf_ou.description	AS ou_description, " 
                                    + "mf_ou.unit_name		AS ou_unit_name, " 
                                    + "mf_ou.localization_key	AS ou_localization_key " 
                                    +"FROM " + m_strEntryTableName + " " +
                                   "INNER JOIN msg_field mf_in ON mf_in.msg_field_id = " +
                                                                     m_strEntryTableName + ".in_msg_field_id " +
                                   "INNER JOIN msg_field mf_ou ON mf_ou.msg_field_id = " +
                                                                      m_strEntryTableName + ".out_msg_field_id " +
                                                                    "WHERE " + m_strEntryTableName + ".msg_field_dict_id = " + ID;
            // The join table is created here without columns, just before it is filled.
            if (DataSet.Tables[m_strEntryJoinedTableName] == null)
                DataSet.Tables.Add(m_strEntryJoinedTableName);
            Fill(strInnerJoin, m_strEntryJoinedTableName);
            m_bIsChildJoinedTableLoadedFieldEntries = true;
        }

        /// <summary>
        /// Same pattern for scripts, with one INNER JOIN for the output field and the two extra
        /// columns ou_name_localization_key and ou_kind that m_CreateBagFieldScripts reads.
        /// </summary>
        void m_LoadDictionaryScripts()
        {
            if (DataSet.Tables[m_strFieldScriptTableName] == null)
            {
                AddTable(m_strFieldScriptTableName);

                DataColumn dcKey = DataSet.Tables[m_strFieldScriptTableName].Columns["script_id"];
                dcKey.AutoIncrement = true;
                dcKey.AutoIncrementSeed = -1;
                dcKey.AutoIncrementStep = -1;
                DataSet.Relations.Add("dict_script_rel",
                                       DataSet.Tables[m_strTableName].Columns["msg_field_dict_id"],
                                       DataSet.Tables[m_strFieldScriptTableName].Columns["msg_field_dict_id"]);
            }

            // Load from persistent data to base
            string strInnerJoin = "SELECT " + 
                                    m_strFieldScriptTableName + ".script_id, " + 
                                    m_strFieldScriptTableName + ".msg_field_dict_id, " +
                                    m_strFieldScriptTableName + ".script, " +
                                    "mf_ou.msg_field_id 	AS ou_msg_field_id, " +
                                    "mf_ou.msg_ns_id 		AS ou_msg_ns_id, " +
                                    "mf_ou.type 			AS ou_type, " +
                                    "mf_ou.name			AS ou_name, " +
                                    "mf_ou.description	AS ou_description, " + 
                                    "mf_ou.unit_name		AS ou_unit_name, " +
                                    "mf_ou.localization_key		AS ou_localization_key " + ", "+
                                    "mf_ou.name_localization_key		AS ou_name_localization_key " + ", " +
                                    "mf_ou.kind		AS ou_kind " + 
                                   "FROM " + m_strFieldScriptTableName + " " +
                                   "INNER JOIN msg_field mf_ou ON mf_ou.msg_field_id = " +
                                                                      m_strFieldScriptTableName + ".out_msg_field_id " +
                                                                    "WHERE " + m_strFieldScriptTableName + ".msg_field_dict_id = " + ID;
            if (DataSet.Tables[m_strScriptJoinedTableName] == null)
                DataSet.Tables.Add(m_strScriptJoinedTableName);
            Fill(strInnerJoin, m_strScriptJoinedTableName);
            m_bIsChildJoinedTableLoadedFieldScripts = true;
        }

        /// <summary>
        /// Same pattern for trip definitions, but the LEFT JOIN keeps rows whose out_msg_field_id
        /// is empty or unknown. If this runs before m_LoadDictionaryTripDefinitionForAdding, the
        /// relation is named dict_trip_definition_rel; only one of the two names is ever used,
        /// since both sit behind the same missing-table check.
        /// </summary>
        void m_LoadDictionaryTripDefinition()
        {
            if (DataSet.Tables[m_strFieldTripDefinitionTableName] == null)
            {
                AddTable(m_strFieldTripDefinitionTableName);

                DataColumn dcKey = DataSet.Tables[m_strFieldTripDefinitionTableName].Columns["trip_definition_id"];
                dcKey.AutoIncrement = true;
                dcKey.AutoIncrementSeed = -1;
                dcKey.AutoIncrementStep = -1;
                DataSet.Relations.Add("dict_trip_definition_rel",
                                       DataSet.Tables[m_strTableName].Columns["msg_field_dict_id"],
                                       DataSet.Tables[m_strFieldTripDefinitionTableName].Columns["msg_field_dict_id"]);
            }

            // Load from persistent data to base
            string strInnerJoin = "SELECT " +
                                    m_strFieldTripDefinitionTableName + ".trip_definition_id, " +
                                    m_strFieldTripDefinitionTableName + ".msg_field_dict_id, " +
                                    m_strFieldTripDefinitionTableName + ".trip_definition_type, " +
                                    m_strFieldTripDefinitionTableName + ".extended_idle, " +
                                    m_strFieldTripDefinitionTableName + ".min_idle_time, " +
                                    "mf_ou.msg_field_id 	AS ou_msg_field_id, " +
                                    "mf_ou.msg_ns_id 		AS ou_msg_ns_id, " +
                                    "mf_ou.type 			AS ou_type, " +
                                    "mf_ou.name			AS ou_name, " +
                                    "mf_ou.description	AS ou_description, " +
                                    "mf_ou.unit_name		AS ou_unit_name, " +
                                    "mf_ou.localization_key		AS ou_localization_key " +
                                   "FROM " + m_strFieldTripDefinitionTableName + " " +
                                   "LEFT JOIN msg_field mf_ou ON mf_ou.msg_field_id = " +
                                                                      m_strFieldTripDefinitionTableName + ".out_msg_field_id " +
                                                                    "WHERE " + m_strFieldTripDefinitionTableName + ".msg_field_dict_id = " + ID;
            if (DataSet.Tables[m_strTripDefinitionJoinedTableName] == null)
                DataSet.Tables.Add(m_strTripDefinitionJoinedTableName);
            Fill(strInnerJoin, m_strTripDefinitionJoinedTableName);
            m_bIsChildJoinedTableLoadedFieldTripDefinitions = true;
        }

        /// <summary>
        /// Clears only the join flags before the base Update, so the next read of FieldEntryBags,
        /// ScriptBags or TripDefinitionsBags queries again instead of returning rows read before
        /// the save. The plain child tables stay loaded and keep their flags.
        /// </summary>
        public override void Update()
        {
            m_bIsChildJoinedTableLoadedFieldEntries = false;
            m_bIsChildJoinedTableLoadedFieldScripts = false;
            m_bIsChildJoinedTableLoadedFieldTripDefinitions = false;
            base.Update();
        }

        /// <summary>
        /// Only calls the base removal; the child tables and flags are not touched here.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
        }
    }
}
