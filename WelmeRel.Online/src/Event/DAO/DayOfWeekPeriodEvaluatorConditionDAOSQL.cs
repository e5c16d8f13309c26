/*
 * Persists an evaluator condition's day-of-week periods in a child table joined to the
 * evaluator_condition row by evaluator_condition_id. Loading the parent row also fills the child
 * table, and OnLoaded for the child table turns each row into a DayOfWeekPeriod in a cached list
 * that callers read and edit through DayOfWeekPeriods. Update saves in two passes: it deletes
 * every child row and saves, then adds one fresh row per cached period and saves again. After that
 * it marks the cache stale, so the next read of DayOfWeekPeriods refills it from the database.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;

using Privitix.DAO;
using Privitix.Reflection.DAO;
using Privitix.Time;

namespace WelmeRel.Online.Event.DAO
{
	public abstract class DayOfWeekPeriodEvaluatorConditionDAOSQL: EvaluatorConditionDAOSQL
	{
		/// <summary>
		/// Name of the child table that holds one row per period.
		/// </summary>
		protected readonly string TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD = "evaluator_condition_dayofweek_period";

		/// <summary>
		/// The same list instance is cleared and refilled on every reload, so a reference a caller
		/// still holds shows the reloaded contents.
		/// </summary>
		private List<DayOfWeekPeriod> m_lstDayOfWeekPeriods = new List<DayOfWeekPeriod>();

        /// <summary>
        /// Set only when OnLoaded has rebuilt the list from the child table, and cleared at the end
        /// of Update.
        /// </summary>
        private bool m_bIsDayOfWeekPeriodsLoaded = false;

		public DayOfWeekPeriodEvaluatorConditionDAOSQL() : base(true)
		{
			// The base constructor has already registered the parent table, so the child table is
			// added second.
			AddTable(TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD);
		}

		protected override void OnDataSetCreated(DataSet ds)
		{
			base.OnDataSetCreated(ds);
			// Negative seed and step give rows added before saving temporary ids -1, -2, -3 and so
			// on, kept apart from ids loaded from the database.
			ds.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Columns["evaluator_condition_dayofweek_period_id"].AutoIncrement = true;
			ds.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Columns["evaluator_condition_dayofweek_period_id"].AutoIncrementSeed = -1;
			ds.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Columns["evaluator_condition_dayofweek_period_id"].AutoIncrementStep = -1;

			// The last argument false creates the relation without constraints, so child rows are
			// not checked against a parent row in the DataSet.
			ds.Relations.Add("evaluator_condition_evaluator_condition_dayofweek_periods",
				ds.Tables[PARENT_TABLE_NAME].Columns["evaluator_condition_id"],
				ds.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Columns["evaluator_condition_id"],
				false);
		}

		protected override bool DisablePoolingOnDataSetAccess { get { return true; } }

		public IList<DayOfWeekPeriod> DayOfWeekPeriods
		{
			get
			{			    
			    if (!m_bIsDayOfWeekPeriodsLoaded)
                {
                    
					// Loads only this condition's rows; the list itself is rebuilt when OnLoaded
					// runs for the child table, which is also what sets the loaded flag.
					Fill("SELECT * FROM " + TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD + " WHERE evaluator_condition_id = " + ID, 
						TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD);
				}
				return m_lstDayOfWeekPeriods;
			}
		}

        protected override void OnLoaded(string strTableName)
		{
			// Once the parent row is loaded, its periods are loaded too; if it has none, the child
			// table's evaluator_condition_id is set to this ID.
			if (strTableName == PARENT_TABLE_NAME)
			{
				Fill("SELECT * FROM " + TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD + " WHERE evaluator_condition_id = " + ID, 
					TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD);
				if (IsDerivedTableEmpty(TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD))
				    SetInteger(TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD, "evaluator_condition_id", ID);
			}
			else if (strTableName == TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD)
			{
				// Clearing first keeps repeated loads from duplicating periods.
				m_lstDayOfWeekPeriods.Clear();
				foreach (DataRow row in DataSet.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Rows)
				{
					DayOfWeekPeriod period = DataRowToDayOfWeekPeriod(row);
					m_lstDayOfWeekPeriods.Add(period);
				}
                m_bIsDayOfWeekPeriodsLoaded = true;
			}
			// The base handler runs for every table, after the work above.
			base.OnLoaded(strTableName);
		}

        /// <summary>
        /// Only inserts of the parent row reach the base handler; inserts of child rows are not
        /// passed on.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			if (e.Row.Table.TableName == PARENT_TABLE_NAME)
			{
				base.OnRowInserted(e);
				// After the base handler, the inserted parent row's evaluator_condition_id is set
				// to the current ID.
				SetInteger(e.Row, "evaluator_condition_id", ID);
			}
		}

		public override void Update()
		{
			// For a deleted condition only the base save runs, with no period check and no rewrite
			// of child rows.
			if (IsBaseDataRowDeleted)
				base.Update();
			else
			{
				// An empty list is rejected before anything is written; if the cache is stale,
				// this read reloads it from the database first.
				if (DayOfWeekPeriods.Count == 0)
					throw new DAOException("DayOfWeekPeriodPreCondition must have at least one DayOfWeekPeriod");

				// Select() returns an array copy, so marking rows deleted inside the loop does not
				// change the collection being walked.
				foreach (DataRow row in DataSet.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Select())
				{
					row.Delete();
				}

				// The first save sends the deletions, so the rows added below are fresh inserts
				// and not edits of old rows.
				base.Update();

				// Rows are rebuilt from the cached list, with times stored as TimeSpan ticks; for
				// example 08:30 is 8.5 × 3600 s × 10,000,000 = 306000000000 ticks.
				foreach (DayOfWeekPeriod period in m_lstDayOfWeekPeriods)
				{
						DataRow dayOfWeek = DataSet.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].NewRow();
					SetLong(dayOfWeek,"start_time_of_day", period.StartTimeOfDay.Ticks);
					SetLong(dayOfWeek,"stop_time_of_day", period.StopTimeOfDay.Ticks);
					SetInteger(dayOfWeek,"day_of_week", (int)period.DayOfWeek);
					SetInteger(dayOfWeek,"evaluation_method", (int)period.EvaluationMethod);
					SetInteger(dayOfWeek,"evaluator_condition_id", ID);
						DataSet.Tables[TABLE_EVALUATOR_CONDITION_DAYOFWEEK_PERIOD].Rows.Add(dayOfWeek);
					}
	
					// The second save inserts the rebuilt rows.
					base.Update();
			}
            //force lazy loading on next invocation of DayOfWeekPeriods
            m_bIsDayOfWeekPeriodsLoaded = false;
		}

		/// <summary>
		/// Reverses the column mapping used in Update: ticks become TimeSpans, and integers are
		/// cast to the enums without a range check, so an unknown stored number becomes an
		/// undefined enum value.
		/// </summary>
		private DayOfWeekPeriod DataRowToDayOfWeekPeriod(DataRow dataRow)
		{
			long lStartTimeOfDay = GetLong("start_time_of_day", dataRow);
			long lStopTimeOfDay = GetLong("stop_time_of_day", dataRow);
			PeriodDayOfWeek dayOfWeek = (PeriodDayOfWeek)GetInteger("day_of_week", dataRow);
			PeriodEvaluationMethod evaluationMethod = (PeriodEvaluationMethod)GetInteger("evaluation_method", dataRow);

			return new DayOfWeekPeriod(new TimeSpan(lStartTimeOfDay), new TimeSpan(lStopTimeOfDay), dayOfWeek, evaluationMethod);
		}
	}
}
