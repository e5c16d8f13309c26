/*
 * Defines DAO types for stored event expressions, reading and writing typed properties as columns
 * of the parent expression table or, for scripts, of a child table. Message expressions add a
 * message field ID and a relational operator, and string comparisons add a compare string.
 * Integrity expressions map a delta, an invert flag and a method name onto the generic value
 * columns. The script DAO keeps its child row keyed by the parent ID: it loads the child after the
 * parent loads and stamps the ID once the parent row is inserted.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Data.Common;

using Privitix.Nmea;

namespace WelmeRel.Online.Event.DAO
{
	#region StringCompareExpressionDAO
	public class StringCompareExpressionDAO : MessageExpressionDAOSQL
	{
		public StringCompareExpressionDAO() : base(true) {}

		public string CompareString
		{
			get{ return GetString(PARENT_TABLE_NAME, "value_string"); }
			set{ SetString(PARENT_TABLE_NAME, "value_string", value); }
		}
	}
	#endregion

	#region MessageExpressionDAOSQL
	public abstract class MessageExpressionDAOSQL : EventExpressionDAOSQL
	{
		public MessageExpressionDAOSQL(){}

		protected MessageExpressionDAOSQL(bool bPooledDAO) :base(bPooledDAO) {}
		
		public virtual int MessageFieldID
		{
			get{ return GetInteger(PARENT_TABLE_NAME, "msg_field_id"); }
			set{ SetIntegerNull(PARENT_TABLE_NAME, "msg_field_id", value); }
		}

		public virtual RelationalOperator RelationalOperator
		{
			get{
				string strValue = GetString(PARENT_TABLE_NAME, "relational_operator");
				// A missing column value reads as EQUAL, while any other text must match an enum
				// member name or Enum.Parse throws.
				return strValue == null? RelationalOperator.EQUAL : (RelationalOperator)Enum.Parse(typeof(RelationalOperator), strValue);
			}
			set{ SetString(PARENT_TABLE_NAME, "relational_operator", value.ToString()); }
		}
	}
	#endregion

	#region ScriptExpressionDAO
	public class ScriptExpressionDAOSQL : EventExpressionDAOSQL
	{
		protected readonly string EXPRESSION_CHILD_TABLE_NAME = "script_event_expression";

		public string Script
		{
			get{ return GetString(EXPRESSION_CHILD_TABLE_NAME, "script"); }
			set{ SetString(EXPRESSION_CHILD_TABLE_NAME, "script", value); }
		}

		public delegate void OnUpdateIDHandler();
		public event OnUpdateIDHandler OnUpdateID;

		public ScriptExpressionDAOSQL()
		{
			this.AddTable(EXPRESSION_CHILD_TABLE_NAME);
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			base.OnRowInserted(e);

			if (e.Row.Table.TableName == this.PARENT_TABLE_NAME)
			{
				// The parent's ID is known only after its insert, so the child row's key is set at
				// this point.
				this.SetInteger(this.EXPRESSION_CHILD_TABLE_NAME, "gate_event_expression_id", this.ID);
			}
		}

		protected override void OnLoaded(string strLoadedTableName)
		{
			if (strLoadedTableName == this.PARENT_TABLE_NAME)
			{
				this.Fill("SELECT * FROM " + EXPRESSION_CHILD_TABLE_NAME + " WHERE gate_event_expression_id = " + this.ID, 
					EXPRESSION_CHILD_TABLE_NAME);

				// When no stored script row exists, a new one is begun that carries the parent's
				// ID.
				if (this.IsDerivedTableEmpty(EXPRESSION_CHILD_TABLE_NAME))
				{
					this.SetInteger(EXPRESSION_CHILD_TABLE_NAME, "gate_event_expression_id", this.ID);
				}
			}

			base.OnLoaded(strLoadedTableName);
		}

		public override void Remove()
		{
			base.Remove();
		}

		public override void Update()
		{
			base.Update();

			try
			{
				// Exceptions raised while firing OnUpdateID, including when nothing has
				// subscribed, are discarded after the base update has already run.
				OnUpdateID();
			}
			catch{}
		}
	}

	public class ScriptExpressionDAOMySQL : ScriptExpressionDAOSQL
	{
		public ScriptExpressionDAOMySQL(){}
	}

	public class ScriptExpressionDAOMSSQL : ScriptExpressionDAOSQL
	{
		public ScriptExpressionDAOMSSQL(){}
	}
	#endregion

	#region IntegrityEventExpressionDAOSQL
	public abstract class IntegrityEventExpressionDAOSQL : EventExpressionDAOSQL
	{
		public IntegrityEventExpressionDAOSQL() : base(true) {}

		public virtual double MaxDelta
		{
			get{ return GetDouble(PARENT_TABLE_NAME, "value_double"); }
			set{ SetDouble(PARENT_TABLE_NAME, "value_double", value); }
		}

		public bool Invert
		{
			get{ return GetBool(PARENT_TABLE_NAME, "value_boolean"); }
			set{ SetBool(PARENT_TABLE_NAME, "value_boolean", value); }
		}

		public string Method
		{
			get
			{ 
				string str = GetString(PARENT_TABLE_NAME, "value_string"); 
				if (String.IsNullOrEmpty(str))
				{
					// A null or empty stored value reads as _DEVICE_ACTIVITY.
					str = "_DEVICE_ACTIVITY";
				}
				return str;
			}
			set{ SetString(PARENT_TABLE_NAME, "value_string", value); }
		}
		
	}
	#endregion
}
