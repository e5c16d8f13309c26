/*
 * Maps one row of the accumulator table to typed properties that read and write named columns
 * through the base row-access class. TypeID and BOType come from the accumulator's type record,
 * which is loaded from the database on every read. Settings and State are parsed lazily from XML
 * columns, and Update writes them back only when they report changes. ClearDataForInfoID deletes a
 * bounded batch of accumulator_data rows for one info ID, using row-limit syntax that depends on
 * the database type.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorDAOSQL : Privitix.Reflection.DAO.TypeInstanceDAOSQL
    {
        public AccumulatorDAOSQL()
            : base(PoolingMode.SingleRow)
        {
            AddTable("accumulator");
            this.Deleted = false;
        }

        public override void LoadByID(int iID)
        {
            // If no row matches, the base stays empty and a NotFoundException is thrown, so
            // callers never work with an unloaded instance.
            Fill("SELECT * FROM accumulator WHERE accumulator_id = " + iID);
            if (IsBaseEmpty)
                throw new NotFoundException("Accumulator not found. ID: " + iID);
        }

        public int AccumulatorTypeID
        {
            get { return GetInteger("accumulator_type_id"); }
            set { SetInteger("accumulator_type_id", value); }
        }

        protected AccumulatorTypeDAOSQL AccumulatorTypeDAO
        {
            get
            {
                // Each read builds and loads a fresh type record, so every TypeID or BOType access
                // costs one query.
                var db = new AccumulatorTypeDAOSQL();
                db.LoadByID(this.AccumulatorTypeID);
                return db;
            }
        }
        public override int TypeID { get { return AccumulatorTypeDAO.TypeID; } }
        /// <summary>
        /// The setter discards its value because the business-object type is taken from the
        /// accumulator type.
        /// </summary>
        public override string BOType { get { return AccumulatorTypeDAO.BOType; } set { } }

        public int AccumulatorInfoID
        {
            get { return GetInteger("current_accumulator_info_id"); }
            set { SetInteger("current_accumulator_info_id", value); }
        }

        private Settings m_settings;
        public Settings Settings
        {
            get
            {
                // Parsed once and cached; OnLoaded clears the cache so a reload parses the new
                // row's settings column.
                if (m_settings == null)
                    m_settings = Settings.LoadXML(GetString("settings"));

                return m_settings;
            }
        }

        private Privitix.Collections.KeyValueStore m_state;
        public Privitix.Collections.KeyValueStore State
        {
            get
            {
                if (m_state == null)
                    m_state = Privitix.Collections.KeyValueStore.LoadXML(GetString("state"));

                return m_state;
            }
        }

        public int UserID
        {
            get { return GetInteger("user_id"); }
            set { SetInteger("user_id", value); }
        }

        public string CustomState
        {
            get { return GetString("custom_state"); }
            set { SetString("custom_state", value); }
        }

        public double LatestValue
        {
            get { return GetDouble("latest_value"); }
            set { SetDouble("latest_value", value); }
        }

        public double AccumulatedDelta
        {
            get { return GetDouble("current_accumulated_delta"); }
            set { SetDouble("current_accumulated_delta", value); }
        }

        public double LatestRecorderValue
        {
            get { return GetDouble("latest_recorded_value"); }
            set { SetDouble("latest_recorded_value", value); }
        }
        
		public bool Deleted
		{
			get { return GetBool("deleted"); }
			set { SetBool("deleted", value); }
		}

        public DateTime Timestamp
        {
            get { return GetUtcDateTime("time_stamp"); }
            set { SetUtcDateTime("time_stamp",value); }
        }

        protected override void OnLoaded(string strTableName)
        {
            base.OnLoaded(strTableName);
            // Without this reset, Settings would keep returning the object parsed from the
            // previous row.
            m_settings = null;
        }

        public override void Update()
        {
            // Rows marked deleted skip all column writes, but base.Update still runs to persist
            // the deletion.
            if (!IsBaseDataRowDeleted)
            {
                // IsModified is checked before the settings and state columns are written below.
                if (IsModified)
                    this.Timestamp = DateTime.UtcNow;

                if (IsBaseNew)
                {
                    // A new row gets a zero delta, replacing any value set on it before the first
                    // save.
                    SetDouble("current_accumulated_delta", 0f);
                }

                if (Settings.HasChanges)
                {
                    SetString("settings", Settings.ToXMLString());
                    // The flag is cleared after the XML is copied into the column, so a later
                    // Update leaves an unchanged column alone.
                    Settings.HasChanges = false;
                }

                if (State.HasChanges)
                {
                    SetString("state", State.ToXMLString());
                    State.HasChanges = false;
                }  
            }
            base.Update();
        }

        /// <returns>The number of rows deleted.</returns>
        public int ClearDataForInfoID(int iID, int iCount)
        {
            // With iID 7 and iCount 500, MSSQL gets "DELETE TOP(500) FROM accumulator_data WHERE
            // accumulator_info_id = 7"; other databases get "... = 7 LIMIT 500".
            string strDelete = DAOFactory.DatabaseType == "MSSQL"
                            ? "DELETE TOP(" + iCount +
                              ") FROM accumulator_data WHERE accumulator_info_id = " + iID
                            : "DELETE FROM accumulator_data WHERE accumulator_info_id = " + iID + " LIMIT " + iCount;

            return ExecuteNonQuery(strDelete);
        }
    }
}
