/*
 * Maps one gate_event_expression row: the properties read and write its columns, LoadByID fills it
 * by gate_event_expression_id, BOType ignores writes and reads null, and CanUseQueryCache returns
 * true.
 */
using System;
using Privitix.Reflection;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Event.DAO
{
	public class EventExpressionDAOSQL : TypeInstanceDAOSQL
	{
		#region --- Constructor(s) ---

		#region --- member table names ---
		protected readonly String PARENT_TABLE_NAME = "gate_event_expression";
		#endregion

		public EventExpressionDAOSQL() :  base()
		{
			AddTable(PARENT_TABLE_NAME);
		}

		/// <summary>
		/// Passes the flag through to the base, while the public constructor uses the base
		/// defaults; both register the same table.
		/// </summary>
		protected EventExpressionDAOSQL(bool bPooledDAO) : base(bPooledDAO)
		{
			this.AddTable(PARENT_TABLE_NAME);
		}
		#endregion

		#region --- BO type property ---
		/// <summary>
		/// Getter returns null.
		/// Setter has no effect.
		/// </summary>
		public override string BOType
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		#endregion

		#region --- EventExpressionEvaluatorID property ---

		public int EventExpressionEvaluatorID
		{
			get
			{
				return GetInteger(PARENT_TABLE_NAME, "gate_event_expression_evaluator_id");
			}
			set
			{
				SetInteger(PARENT_TABLE_NAME, "gate_event_expression_evaluator_id", value);
			}
		}
		#endregion

		public bool IsEndExpression
		{
			get
			{
				return GetBool(PARENT_TABLE_NAME, "is_end_expression");
			}
			set
			{
				SetBool(PARENT_TABLE_NAME, "is_end_expression", value);
			}
		}

		public BooleanOperator OperatorPreviousExpression
		{
			get
			{
				String str = GetString(PARENT_TABLE_NAME, "bool_operator_previous_expression");
				// A NULL column (a new expression) reads as NONE; an unknown value makes Enum.Parse throw.
				return (str == null) ? BooleanOperator.NONE : (BooleanOperator)Enum.Parse(typeof(BooleanOperator), str);
			}
			set
			{
				// Stores the enum name, which is the same text the getter parses back.
				SetString(PARENT_TABLE_NAME, "bool_operator_previous_expression", value.ToString());
			}
		}

		public bool IsOneShot
		{
			get
			{
				return GetBool(PARENT_TABLE_NAME, "is_one_shot");
			}
			set
			{
				SetBool(PARENT_TABLE_NAME, "is_one_shot", value);
			}
		}

		public override void LoadByID(int iID)
		{
			// iID is appended to the SQL text as a number, and no table name is passed to Fill.
			Fill("SELECT * FROM " + PARENT_TABLE_NAME + " WHERE gate_event_expression_id = " + iID);
		}

		protected override bool CanUseQueryCache
		{
			get
			{
				return true;
			}
		}
	}
}
