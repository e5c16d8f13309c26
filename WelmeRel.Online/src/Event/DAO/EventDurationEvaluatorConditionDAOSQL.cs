/*
 * Backs an event-duration evaluator condition with a child table keyed by evaluator_condition_id,
 * which sits beside the inherited parent table. OnDataSetCreated sets up client-side keys and the
 * parent-child relation, and the properties read and write the child row. OnLoaded fetches that
 * row once the parent has loaded, and OnRowInserted copies the parent's ID into it after a parent
 * insert.
 */
using System;
using System.Data;

namespace WelmeRel.Online.Event.DAO
{
	public abstract class EventDurationEvaluatorConditionDAOSQL : EvaluatorConditionDAOSQL
	{
		#region --- constructor ---
		protected readonly String TABLE_EVALUATOR_CONDITION_EVENT_DURATION = "evaluator_condition_event_duration";

		public EventDurationEvaluatorConditionDAOSQL() : base(true)
		{
			AddTable(TABLE_EVALUATOR_CONDITION_EVENT_DURATION);
		}

		protected override void OnDataSetCreated(DataSet ds)
		{
			base.OnDataSetCreated(ds);
			// A negative seed and step give unsaved rows the keys -1, -2, -3 and so on, which stay
			// apart from any positive keys loaded from the table.
			ds.Tables[TABLE_EVALUATOR_CONDITION_EVENT_DURATION].Columns["evaluator_condition_event_duration_id"].AutoIncrement = true;
			ds.Tables[TABLE_EVALUATOR_CONDITION_EVENT_DURATION].Columns["evaluator_condition_event_duration_id"].AutoIncrementSeed = -1;
			ds.Tables[TABLE_EVALUATOR_CONDITION_EVENT_DURATION].Columns["evaluator_condition_event_duration_id"].AutoIncrementStep = -1;

			// Passing false creates no unique or foreign-key constraints, so a child row whose
			// evaluator_condition_id has no matching parent row yet does not throw.
			ds.Relations.Add("evaluator_condition_evaluator_condition_event_durations",
				ds.Tables[PARENT_TABLE_NAME].Columns["evaluator_condition_id"],
				ds.Tables[TABLE_EVALUATOR_CONDITION_EVENT_DURATION].Columns["evaluator_condition_id"],
				false);
		}

		#endregion

		public RelationalOperator RelationalOperator
		{
			get
			{
				String str = GetString(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "relational_operator");
				// A NULL column reads as GREATER_OR_EQUAL. Any other text must match an enum name,
				// as the setter's ToString writes it, or Enum.Parse throws.
				return (str == null) ? RelationalOperator.GREATER_OR_EQUAL : (RelationalOperator) Enum.Parse(typeof (RelationalOperator), str);
			}
			set
			{
				SetString(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "relational_operator", value.ToString());
			}
		}

		public long EventDuration
		{
			get
			{
				return GetLong(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "event_duration");
			}
			set
			{
				SetLong(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "event_duration", value);
			}
		}
		
		public bool AutoTrigger
		{
			get
			{
				return GetBool(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "auto_trigger");
			}
			set
			{
				SetBool(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "auto_trigger", value);
			}
		}

		protected override void OnLoaded(string strTableName)
		{
			if(strTableName == PARENT_TABLE_NAME)
			{
				// The child row is fetched only after the parent table loads, because ID is
				// appended to the SQL text.
				Fill("SELECT * FROM " + TABLE_EVALUATOR_CONDITION_EVENT_DURATION + " WHERE evaluator_condition_id = " + ID, TABLE_EVALUATOR_CONDITION_EVENT_DURATION);
				if(IsDerivedTableEmpty(TABLE_EVALUATOR_CONDITION_EVENT_DURATION))
				{
					// derived table empty, define that this is for us
					SetInteger(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "evaluator_condition_id", ID);
				}
			}

			base.OnLoaded (strTableName);
		}

		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
		{
			if(e.Row.Table.TableName == PARENT_TABLE_NAME)
			{
				// The base runs first and ID is copied afterwards, while inserts of child rows
				// skip the base entirely.
				base.OnRowInserted (e);
				SetInteger(TABLE_EVALUATOR_CONDITION_EVENT_DURATION, "evaluator_condition_id", ID);
			}
		}
	}
}
