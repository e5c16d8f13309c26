/*
 * The notifier DAO is extended with two related tables in its DataSet. The script_notifier table
 * holds one row per notifier, keyed by notifier_id, and script_notifier_includes holds that row's
 * include files, keyed by script_notifier_id. Loading cascades: once the parent table loads, the
 * script row is filled, and that in turn fills the includes. Include files are edited in a lazily
 * built, cached list, and Update reconciles the include rows with that list before base.Update
 * saves everything. The cache is then dropped so it is rebuilt from the table.
 */
using System;
using System.Collections.Generic;

using System.Data;

namespace WelmeRel.Online.Notification.Script.DAO
{
    /// <summary>
    /// DAO for reading the script_notifier and script_notifier_includes tables
    /// </summary>
    public class ScriptNotifierDAOMySQL : ScriptNotifierDAOSQL
    {
        public ScriptNotifierDAOMySQL()
            : base()
        {

        }
    }

    /// <summary>
    /// DAO for reading the script_notifier and script_notifier_includes tables
    /// </summary>
    public class ScriptNotifierDAOMSSQL : ScriptNotifierDAOSQL
    {
        public ScriptNotifierDAOMSSQL()
			: base()
        {
        }
    }

    /// <summary>
    /// DAO for reading script_notifier table's
    /// </summary>
    public class ScriptNotifierDAOSQL : WelmeRel.Online.Notification.DAO.NotifierDAOSQL
    {
        private readonly string SCRIPT_TABLE = "script_notifier";
		private readonly string SCRIPT_INCLUDES_TABLE = "script_notifier_includes";

		/// <summary>
		/// null means the list is rebuilt from the includes table the next time IncludeFiles is
		/// read.
		/// </summary>
		private List<string> m_lstIncludes = null;

        public ScriptNotifierDAOSQL()
        {
            this.AddTable(SCRIPT_TABLE);

            // Links the script row to the parent notifier row on notifier_id.
            DataSet.Relations.Add(
                "fk_script_notifier_notifier",
                DataSet.Tables[PARENT_TABLE_NAME].Columns["notifier_id"],
                DataSet.Tables[SCRIPT_TABLE].Columns["notifier_id"]);

			this.AddTable(SCRIPT_INCLUDES_TABLE);

			// Links include rows to their script row on script_notifier_id.
			DataSet.Relations.Add(
				"fk_script_notifier_includes_notifier",
				DataSet.Tables[SCRIPT_TABLE].Columns["script_notifier_id"],
				DataSet.Tables[SCRIPT_INCLUDES_TABLE].Columns["script_notifier_id"]);

			// New script rows get the keys -1, -2 and so on, which gives new include rows a key to
			// reference before the insert returns the real ID.
			DataColumn column = DataSet.Tables[SCRIPT_TABLE].Columns["script_notifier_id"];
			column.AutoIncrement = true;
			column.AutoIncrementSeed = -1;
			column.AutoIncrementStep = -1;
        }

        public int ScriptNotifierID
        {
            get
            {
                return GetInteger(SCRIPT_TABLE, "script_notifier_id");
            }
        }

        public string Script
        {
            get
            {
                return GetString(SCRIPT_TABLE, "script");
            }
            set
            {
                SetString(SCRIPT_TABLE, "script", value);
            }
        }

        public DateTime ServerTimeStamp
        {
            get
            {
                return GetUtcDateTime(SCRIPT_TABLE, "server_time_stamp");
            }
            set
            {
                SetUtcDateTime(SCRIPT_TABLE, "server_time_stamp", value);
            }
        }

        public int ScriptExecutionMode
        {
            get
            {
                return GetInteger(SCRIPT_TABLE, "script_execution_mode");
            }
            set
            {
                SetInteger(SCRIPT_TABLE, "script_execution_mode", value);
            }
        }

		/// <summary>
		/// Clears only the cached list. The include rows are deleted when Update reconciles them.
		/// </summary>
		public void ClearIncludeFiles()
		{
			IncludeFiles.Clear();
		}

		/// <summary>
		/// Removes every equal entry, so duplicates go together; it is true when at least one was
		/// removed.
		/// </summary>
		public bool RemoveIncludeFile(string strIncludeFile)
		{
			return IncludeFiles.RemoveAll(includeFile => includeFile == strIncludeFile) > 0;
		}

		/// <summary>
		/// Removing first means that a file set twice appears only once, and a null or empty name
		/// only removes and never adds.
		/// </summary>
		public void SetIncludeFile(string strIncludeFile)
		{
			RemoveIncludeFile(strIncludeFile);

			if (!string.IsNullOrEmpty(strIncludeFile))
			{
				IncludeFiles.Add(strIncludeFile);
			}
		}

		public List<string> IncludeFiles
		{
			get
			{
				// Built on first access from the rows in the includes table. Later changes go to
				// the list, not to the table, until Update runs.
				if (m_lstIncludes == null)
				{
					m_lstIncludes = new List<string>();

					foreach (DataRow dr in DataSet.Tables[SCRIPT_INCLUDES_TABLE].Rows)
					{
						m_lstIncludes.Add(GetString("include_file", dr));
					}
				}

				return m_lstIncludes;
			}
		}

		/// <summary>
		/// Any list edits that have not been reconciled by Update are discarded.
		/// </summary>
		protected void InvalidateIncludeFilesList()
		{
			m_lstIncludes = null;
		}

		/// <summary>
		/// Include rows skip the base handling. Once the parent notifier row is inserted, its ID is
		/// copied into the script row's notifier_id so that the script row saves with the real key.
		/// </summary>
		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
		{
			if (e.Row.Table.TableName != SCRIPT_INCLUDES_TABLE)
			{
				base.OnRowInserted(e);
			}
			
			if(e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                SetInteger(SCRIPT_TABLE, "notifier_id", ID);
            }
		}

        protected override void OnLoaded(string strTableName)
        {
            if (strTableName == PARENT_TABLE_NAME)
            {
                // Loading the parent triggers the script row fill, and that fill comes back here
                // as SCRIPT_TABLE to load the includes.
                Fill("SELECT * FROM " + SCRIPT_TABLE + " WHERE notifier_id = " + ID, SCRIPT_TABLE);
            }
			else if (strTableName == SCRIPT_TABLE)
			{
				// The cache is dropped before the refill, so the list is built from the newly
				// loaded include rows.
				InvalidateIncludeFilesList();

				Fill("SELECT * FROM " + SCRIPT_INCLUDES_TABLE + " WHERE script_notifier_id = " + ScriptNotifierID, SCRIPT_INCLUDES_TABLE);
			}

            base.OnLoaded(strTableName);
        }

        public override void Update()
        {
			int iNotifierID = 0, iScriptNotifierID = 0;

			// Notifier
            if (BaseDataRow.RowState == DataRowState.Detached)
            {
                SetInteger("type_id", this.TypeID);
                DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(BaseDataRow);
            }

			// A deleted row cannot be read, so the ID stays 0 in that case.
			if (BaseDataRow.RowState != DataRowState.Deleted)
				iNotifierID = GetInteger("notifier_id");

			// Script
			if (BaseDataRow.RowState == DataRowState.Added)
			{
				DataRow drNew = DataSet.Tables[SCRIPT_TABLE].NewRow();

				SetInteger(drNew, "notifier_id", iNotifierID);
				SetString(drNew, "script", Script);
				SetInteger(drNew, "script_execution_mode", ScriptExecutionMode);
				SetUtcDateTime(drNew, "server_time_stamp", ServerTimeStamp);

				DataSet.Tables[SCRIPT_TABLE].Rows.Add(drNew);
			}

			// The first row is taken as this notifier's only script row.
			DataRow drScriptNotifier = DataSet.Tables[SCRIPT_TABLE].Rows[0];

			if (drScriptNotifier.RowState != DataRowState.Deleted)
				iScriptNotifierID = GetInteger("script_notifier_id", drScriptNotifier);

			// Includes
			if (BaseDataRow.RowState != DataRowState.Deleted)
			{
				// Deletes the rows whose file is no longer in the list. For example, with the list
				// {a, c} and rows {a, b}, row b is deleted.
				foreach (DataRow dr in DataSet.Tables[SCRIPT_INCLUDES_TABLE].Rows)
				{
					if (IncludeFiles.FindIndex(includeFile => includeFile == GetString("include_file", dr)) == -1)
					{
						dr.Delete();
					}
				}

				// Reuses an existing row for each file and adds a row for each missing file, tied
				// to the script row's ID, which may still be negative. Continuing the example
				// above, row a is kept and a new row c is added.
				foreach (string includeFile in IncludeFiles)
				{
					DataRow drInclude = FindRow(SCRIPT_INCLUDES_TABLE, row => GetString("include_file", row) == includeFile);

					if (drInclude == null)
						drInclude = DataSet.Tables[SCRIPT_INCLUDES_TABLE].NewRow();

					SetString(drInclude, "include_file", includeFile);

					if (drInclude.RowState == DataRowState.Detached)
					{
						SetInteger(drInclude, "script_notifier_id", iScriptNotifierID);
						DataSet.Tables[SCRIPT_INCLUDES_TABLE].Rows.Add(drInclude);
					}
				}
			}

            base.Update();

			// After saving, the list is rebuilt from the stored include rows the next time it is
			// read.
			InvalidateIncludeFilesList();
        }
    }
}
