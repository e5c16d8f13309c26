/*
 * Buffers accumulator writes in a DataSet and commits them through Update, covering one
 * accumulator_info range, its data rows and its corrections. The caller calls Load or
 * NewAccumulatorInfo before Add, because Add extends the info row's min/max range and links each
 * new data row to it. Correct records a correction and, for user and reset kinds, an opposite
 * delta at the next reset. Batch deletes rely on the Top/Limit hooks that each SQL dialect
 * subclass overrides.
 */
using System;
using Privitix.DAO;
using System.Data;
using System.Data.Common;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.Accumulator;


namespace WelmeRel.Online.Accumulator.DAO
{
    public abstract class AccumulatorDataWriterDAOSQL : DAOBase
    {
        private static readonly string tbl_accumulator_data = "accumulator_data";
        private static readonly string tbl_accumulator_info = "accumulator_info";
        private static readonly string tbl_accumulator_correction = "accumulator_correction";

		private int _iUserID;
        private int _iAccumulatorID;

        private Accumulator.AccumulatorInfo _Info;

        private long _lLastInsertedID = 0;
        private DataRow _drInfo = null;

        public AccumulatorDataWriterDAOSQL(int iAccumulatorID, int iUserID)
            : base(tbl_accumulator_info)
        {
            _iAccumulatorID = iAccumulatorID;
			_iUserID = iUserID;

			AddTable(tbl_accumulator_data);

			DataColumn dcData = DataSet.Tables[tbl_accumulator_data].Columns["accumulator_info_id"];
			DataColumn dcInfo = DataSet.Tables[tbl_accumulator_info].Columns["accumulator_info_id"];

			// The relation links data rows to their info row, so a change to the info key also
			// carries over to the child data rows.
			DataSet.Relations.Add("FK_accumulator_info_id", dcInfo, dcData);
			
			DataColumn iInfoKey = DataSet.Tables[tbl_accumulator_info].Columns["accumulator_info_id"];
			// New info rows get negative temporary keys (-1, -2, …), which cannot collide with
			// keys already stored in the database.
			iInfoKey.AutoIncrement = true;
			iInfoKey.AutoIncrementSeed = -1;
			iInfoKey.AutoIncrementStep = -1;

			AddTable(tbl_accumulator_correction);
		}

		/// <summary>
		/// Uses the stored info row if it exists, otherwise starts a new detached one. Either way,
		/// the cached _Info is cleared so it is rebuilt from the current row.
		/// </summary>
		public void Load(int iAccumulatoInfoID)
		{
			Fill("SELECT * FROM accumulator_info WHERE accumulator_info_id = " + iAccumulatoInfoID, tbl_accumulator_info);
			if (DataSet.Tables[tbl_accumulator_info].Rows.Count == 0)
            {
				NewAccumulatorInfo();
            }
			else
			{
				_drInfo = DataSet.Tables[tbl_accumulator_info].Rows[0];
				_Info = null;
			}
		}

        public Accumulator.AccumulatorInfo AccumulatorInfo
        {
            get
            {
                // Built lazily from _drInfo and cached. Load, NewAccumulatorInfo and an inserted
                // info row reset it.
                if (_Info == null)
                {
                    _Info = new Accumulator.AccumulatorInfo(
                                        GetInteger("accumulator_info_id", _drInfo),
                                        GetUtcDateTime("min_time_stamp", _drInfo),
                                        GetUtcDateTime("max_time_stamp", _drInfo));
                }

                return _Info;
            }
        }

        public long LastInsertedDataID
        {
            get
            {
                return _lLastInsertedID;
            }
        }

        /// <summary>
        /// The row stays detached until the first Add, which fills in min/max and attaches it.
        /// </summary>
        public void NewAccumulatorInfo()
        {
            _drInfo = DataSet.Tables[tbl_accumulator_info].NewRow();
            SetInteger(_drInfo, "accumulator_id", _iAccumulatorID);
            SetInteger(_drInfo, "user_id", _iUserID);
            SetBool(_drInfo, "dirty", false);

            _Info = null;
        }

        /// <summary>
        /// Widens the info range to include dtTime and writes the new bounds to the info row. It
        /// then queues a data row that references the info row's key, which is temporary while
        /// unsaved. Nothing reaches the database until Update.
        /// </summary>
        public void Add(double dblValue, DateTime dtTime)
        {
            AccumulatorInfo.Add(dtTime);
            SetUtcDateTime(_drInfo, "min_time_stamp", AccumulatorInfo.MinTime);
            SetUtcDateTime(_drInfo, "max_time_stamp", AccumulatorInfo.MaxTime);

            if (_drInfo.RowState == DataRowState.Detached)
            {
                DataSet.Tables[tbl_accumulator_info].Rows.Add(_drInfo);
            }

            DataRow drData = DataSet.Tables[tbl_accumulator_data].NewRow();
			
			SetInteger(drData, "accumulator_id", _iAccumulatorID);
            SetInteger(drData, "accumulator_info_id", GetInteger("accumulator_info_id", _drInfo));
            SetDouble(drData, "data", dblValue);
            SetUtcDateTime(drData, "time_stamp", dtTime);

            DataSet.Tables[tbl_accumulator_data].Rows.Add(drData);
		}

		/// <summary>
		/// Deletes corrections in (start, end], of one kind unless kind is Any, and returns the
		/// affected row count.
		/// </summary>
		public int ClearCorrections(int iAccumulatorID, DateTime start, DateTime end, CorrectionKind kind)
        {
			string sql = @"DELETE c FROM accumulator_correction c WHERE c.accumulator_id = " + iAccumulatorID + 
					" AND c.time_stamp > " + BuildDateTimeString(start) +
					" AND c.time_stamp <= " + BuildDateTimeString(end) +
					(kind != CorrectionKind.Any ? " AND c.delta_type = " + (int)kind : "");
	
			return ExecuteNonQuery(sql);
        }


        /// <summary>
        /// Loads the corrections already stored for the data row. If there are none, it creates
        /// one. If one exists, it normally adds the new delta to the stored delta. For a
        /// ScheduledReset that is not an adjustment, it instead copies the data row and attaches a
        /// fresh correction to the copy.
        /// </summary>
        private void m_correct(Int64 lDataID, double dblDelta, DateTime time, CorrectionKind kind, bool adjustment)
        {
            Fill("SELECT * FROM " + tbl_accumulator_correction + 
				" WHERE accumulator_data_id = " + lDataID + 
				(kind != CorrectionKind.Any ? " AND delta_type = " + (int)kind : "")
				, tbl_accumulator_correction);

            DataRow drCorrection = null;
            if (DataSet.Tables[tbl_accumulator_correction].Rows.Count == 0)
            {
                drCorrection = DataSet.Tables[tbl_accumulator_correction].NewRow();
                SetLong(drCorrection, "accumulator_data_id", lDataID);
				SetInteger(drCorrection, "accumulator_id", _iAccumulatorID);
				SetInteger(drCorrection, "delta_type", (int)kind);
            }
			else if (kind == CorrectionKind.ScheduledReset && !adjustment)
			{
				/*
				Scheduled resets are latched to the highest logged value for that time period.

				If there is no logged value for the accumulator for that period,
				GetNextRawCorrection would detect two different corrections, and thereby divide it
				and add 2 different corrections instead of one.

				Using the parameter adjustment it is controlled if a correction has been done as a scheduled reset correction but has no accumulator value written to DB before.
				If a reset has not been done before it will be emulated by adding a scheduled reset correction with information provided in the associated data for the latched scheduled reset correction.
				 */
				bool isDataLoaded = false;
				// The data row's info row must be in the DataSet before the copied data row is
				// added, otherwise the relation's constraint fails.
				int iAccumulatorInfoId = (int)ExecuteScalar("select accumulator_info_id from accumulator_data where accumulator_data_id = " + lDataID);
				foreach (DataRow drInfo in DataSet.Tables[tbl_accumulator_info].Rows)
				{
					if (GetInteger("accumulator_info_id", drInfo) == iAccumulatorInfoId)
					{
						isDataLoaded = true;
						break;
					}
				}
				if (!isDataLoaded)
				{
					//When data is not loaded
					Fill("SELECT * FROM " + tbl_accumulator_info + " WHERE accumulator_info_id = " + iAccumulatorInfoId);
				}
				//Load resetted data or else there will be an FK constrain error
				Fill("SELECT * FROM " + tbl_accumulator_data + " WHERE accumulator_data_id = " + lDataID, tbl_accumulator_data);
				DataRow drScheduledSource = DataSet.Tables[tbl_accumulator_data].Rows[0];
				DataRow drNewData = DataSet.Tables[tbl_accumulator_data].NewRow();

				SetInteger(drNewData, "accumulator_id", GetInteger("accumulator_id", drScheduledSource));
				SetInteger(drNewData, "accumulator_info_id", GetInteger("accumulator_info_id", drScheduledSource));
				SetDouble(drNewData, "data", GetDouble("data", drScheduledSource));
				SetUtcDateTime(drNewData, "time_stamp", GetUtcDateTime("time_stamp", drScheduledSource));

				DataSet.Tables[tbl_accumulator_data].Rows.Add(drNewData);
				// base.Update, rather than the override, stores the copy without clearing the
				// tables, so the copy gets its stored id for the correction to reference.
				base.Update();

				//Create new correction correctionated to the emulated accumulator_data originating from the scheduled correction
				drCorrection = DataSet.Tables[tbl_accumulator_correction].NewRow();
				SetLong(drCorrection, "accumulator_data_id", GetLong("accumulator_data_id", drNewData));
				SetInteger(drCorrection, "accumulator_id", GetInteger("accumulator_id", drNewData));
				SetInteger(drCorrection, "delta_type", (int)kind);
			}
            else
            {
                drCorrection = DataSet.Tables[tbl_accumulator_correction].Rows[0];
                dblDelta += GetDouble("delta", drCorrection);
            }

        	SetUtcDateTime(drCorrection, "time_stamp", time);
            SetDouble(drCorrection, "delta", dblDelta);
            
            if (drCorrection.RowState == DataRowState.Detached)
            {
                DataSet.Tables[tbl_accumulator_correction].Rows.Add(drCorrection);
            }
        }

        /// <summary>
        /// For user and reset kinds, the correction is cancelled at the next reset after time. For
        /// example, +5 at 10:00 followed by a reset at 12:00 also records -5 on that reset. Values
        /// read after 12:00 are then unaffected.
        /// </summary>
        public void Correct(Int64 lDataID, double dblDelta, DateTime time, CorrectionKind kind)
        {
            m_correct(lDataID, dblDelta, time, kind, false);

            switch (kind)
            {
                case CorrectionKind.User:
                case CorrectionKind.ScheduledReset:
                case CorrectionKind.VariableTriggeredReset:
                    AccumulatorCorrection ac = new AccumulatorDataReader().GetNextRawCorrection(_iAccumulatorID, time, CorrectionKind.ScheduledReset | CorrectionKind.VariableTriggeredReset);
                    if (ac != null)
                    {
                        //Make sure we commit changes.
                        Update();

                        double dblDelta2 = dblDelta * -1;
                        m_correct(ac.DataID, dblDelta2, ac.Timestamp, ac.Kind, true);
                    }
                    break;
            }
        }

		/// <summary>
		/// Deletes up to iCount data rows of the info row that have no correction. Without
		/// Top/Limit overrides, there is no cap.
		/// </summary>
		public int RemoveAccumulatorDataByInfo(int iAccumulatorInfoID, int iCount)
		{
			return ExecuteNonQuery(@"
				DELETE " + Top(iCount) + @" ad
				FROM   accumulator_data ad 
					   INNER JOIN (SELECT ad_in.*
								   FROM   accumulator_data ad_in
										  LEFT JOIN accumulator_correction ac_in
											ON ad_in.accumulator_data_id = ac_in.accumulator_data_id
								   WHERE  ad_in.accumulator_info_id = " + iAccumulatorInfoID + @"
										  AND ac_in.accumulator_data_id IS NULL " + Limit(iCount) + @") ad_derived
					     ON ad.accumulator_data_id = ad_derived.accumulator_data_id
				WHERE  ad.accumulator_info_id = " + iAccumulatorInfoID);
		}
		/// <summary>
		/// Deletes up to iCount corrections of the accumulator. The cap depends on the dialect
		/// hooks.
		/// </summary>
		public int RemoveAccumulatorCorrection(int iAccumulatorID, int iCount)
		{
			return ExecuteNonQuery("DELETE " + Top(iCount) + " FROM accumulator_correction WHERE accumulator_id = " + iAccumulatorID + " " + Limit(iCount));
		}

		/// <summary>
		/// Deletes up to iCount corrections dated before dtPeriod.
		/// </summary>
		public int RemoveAccumulatorCorrectionByPeriod(int iAccumulatorID, DateTime dtPeriod, int iCount)
		{
            return ExecuteNonQuery("DELETE " + Top(iCount) + " FROM accumulator_correction WHERE accumulator_id = " + iAccumulatorID + " AND time_stamp < " + BuildDateTimeString(dtPeriod) + " " + Limit(iCount));
		}

		/// <summary>
		/// After writing, the data and correction tables are emptied, so later Fill, Rows[0] and
		/// Count checks start fresh. The info table is kept, so _drInfo stays usable.
		/// </summary>
		public override void Update()
        {
            base.Update();

            DataSet.Tables["accumulator_data"].Rows.Clear();
            DataSet.Tables["accumulator_correction"].Rows.Clear();
        }

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            // An inserted info row clears the cache, so the next read picks up the stored key. An
            // inserted data row records its id for LastInsertedDataID.
            if (e.Row.Table.TableName == tbl_accumulator_info)
            {
                _Info = null;
            }
            else if (e.Row.Table.TableName == tbl_accumulator_data)
            {
                _lLastInsertedID = GetLong("accumulator_data_id", e.Row);
            }
        }

		/// <summary>
		/// Both hooks return an empty string here. Each dialect subclass overrides the one it uses.
		/// </summary>
		protected virtual string Top(int iCount)
		{
			return "";
		}

		protected virtual string Limit(int iCount)
		{
			return "";
		}
    }
}
