/*
 * Represents one accumulator_type row, loaded by ID or by name and application, and builds
 * accumulators of the type it names. The business-object type name is checked against non-deleted
 * loadable_type rows through the nested reader, which also resolves it when an accumulator is
 * created. Settings are parsed lazily from the settings column, dropped on each load, and written
 * back as XML by Update only when they changed.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorTypeDAOSQL : DAOItem
    {
        private static readonly string table_name = "accumulator_type";

		private Settings m_settings;

        public AccumulatorTypeDAOSQL()
            : base(table_name, true)
        {
        }

        
        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM accumulator_type WHERE accumulator_type_id = " + iID);
            // Throws NotFoundException when no row matched, so a caller never continues with an
            // empty item after this returns.
            if (IsBaseEmpty) throw new NotFoundException("Accumulator type not found. ID: " + iID);
        }

        public void LoadByNameAndApplication(string strName, int iAppID)
        {
            // The name goes through EscapeString before it is quoted, and rows with application_id
            // 0 match alongside those of iAppID.
            Fill(string.Format("SELECT * FROM accumulator_type WHERE name = '{0}' AND application_id in (0, {1})", DAOBase.EscapeString(strName), iAppID));
            if (IsBaseEmpty) throw new NotFoundException(string.Format("Accumulator type {0} not found. ", strName));
        }

        public int ApplicationID
        {
            get
            {
                return GetInteger("application_id");
            }
            set
            {
                SetInteger("application_id", value);
            }
        }

        public int TypeID
        {
            get
            {
                return GetInteger("type_id");
            }
            set
            {
                SetInteger("type_id", value);
            }
        }
        /// <summary>
        /// Reading returns the stored bo_type text, but writing goes through SetAccumulatorType.
        /// That method rejects a name missing from loadable_type and also updates TypeID.
        /// </summary>
        public override string BOType
        {
            get
            {
                return GetString("bo_type");
            }
            set
            {
                SetAccumulatorType(value);
            }
        }

        public string Name
        {
            get
            {
                return GetString("name");
            }
            set
            {
                SetString("name", value);            
            }
        }

        public string Description
        {
            get
            {
                return GetString("description");
            }
            set
            {
                SetString("description", value);
            }
        }

        public int MessageFieldID
        {
            get
            {
                return GetInteger("msg_field_id");
            }
            set
            {
                SetInteger("msg_field_id", value);
            }
        }

		public Settings Settings
		{
			get
			{
				// Parsed once and cached. OnLoaded clears the cache so a reload re-reads the
				// column, and Update writes it back only when HasChanges is set.
				if (m_settings == null) m_settings = Settings.LoadXML(GetString("settings"));

				return m_settings;
			}
		}

		/// <summary>
		/// Reads only non-deleted loadable_type rows, and GetInstanceID returns 0 for any
		/// arguments.
		/// </summary>
		private class MyTypeInstanceReader : Privitix.Reflection.TypeInstanceReader
		{
			public MyTypeInstanceReader()
				: base()
			{
                this.DaoBaseObject = new MyTypeInstanceReaderDAOSQL();
			}

			protected override int GetInstanceID(System.Collections.Generic.Dictionary<string, object> dicArguments)
			{
				return 0;
			}

            private class MyTypeInstanceReaderDAOSQL : Privitix.Reflection.DAO.TypeInstanceReaderDAOSQL
            {
                protected override string GetSqlCommand()
                {
                    return "SELECT * FROM loadable_type t WHERE t.deleted = 0";
                }
            }
		}

		
		/// <summary>
		/// Throws when the name is not found. TypeID and bo_type are then left unchanged, because
		/// both are set only after the lookup succeeds.
		/// </summary>
		private void SetAccumulatorType(string typeName)
        {
            Privitix.Reflection.TypeInstanceReader reader = new MyTypeInstanceReader();

            Privitix.Reflection.LoadableType? loadableType = reader.GetLoadableType(typeName);
            if (!loadableType.HasValue) throw new System.Exception(string.Format("{0} not found in loadable_type", typeName));

            this.TypeID = loadableType.Value.ID;
            SetString("bo_type", typeName);
        }

		public void SetAccumulatorType(System.Type typeInfo)
		{
            // IsSubclassOf is false for Accumulator itself, so only derived types pass.
            if (!typeInfo.IsSubclassOf(typeof(WelmeRel.Online.Accumulator.Accumulator)))
				throw new System.ArgumentException(string.Format("{0} is not a subclass of Accumulator", typeInfo.FullName), "typeInfo");

			SetAccumulatorType(typeInfo.FullName);
		}

        public Accumulator CreateAccumulatorForUser(int iUserID)
        {
            Accumulator accumulator = CreateAccumulator();

            // Links the new accumulator to this row's ID and the given user, and Update then saves
            // it.
            accumulator.AccumulatorTypeID = this.ID;
            accumulator.UserID = iUserID;

            accumulator.Update();

            return accumulator;
        }

    	public Accumulator CreateAccumulator()
		{
            Privitix.Reflection.TypeInstanceReader reader = new MyTypeInstanceReader();

			Privitix.Reflection.LoadableType? loadableType = reader.GetLoadableType(this.BOType);
			if (!loadableType.HasValue) throw new System.Exception(string.Format("{0} not found in loadable_type", this.BOType));

            // The as cast gives null when the loaded instance is not an Accumulator.
            return Privitix.Reflection.TypeManager.Load(loadableType.Value, false) as Accumulator;
        }

		protected override void OnLoaded(string strTableName)
		{
			base.OnLoaded(strTableName);

			m_settings = null;
		}

        public override void Update()
        {
            // A deleted row skips the settings write and goes straight to base.Update. After a
            // write, HasChanges is reset so unchanged settings are not serialised again.
            if (!IsBaseDataRowDeleted)
            {
                if (this.Settings.HasChanges)
                {
                    SetString("settings", this.Settings.ToXMLString());
                    this.Settings.HasChanges = false;
                }
            }

            base.Update();
        }
    }
}
