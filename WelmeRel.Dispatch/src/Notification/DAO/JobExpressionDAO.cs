/*
 * Adds a job_expression child row holding a tolerance to the event expression data, keyed by
 * gate_event_expression_id. After the parent row is inserted its id is copied into the child key.
 * On a parent load the child row is filled, and when none is found only its key is set.
 */
using System.Data.Common;
using WelmeRel.Online.Event.DAO;

namespace WelmeRel.Dispatch.Notification.DAO
{
	public class JobExpressionDAO : EventExpressionDAOSQL
	{
		private readonly string CHILD_TABLE_NAME = "job_expression";

		public JobExpressionDAO()
		{
			AddTable(CHILD_TABLE_NAME);
		}

		public int Tolerance
		{
			get
			{
				return base.GetInteger(CHILD_TABLE_NAME, "tolerance");
			}
			set
			{
				base.SetInteger(CHILD_TABLE_NAME, "tolerance", value);
			}
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			base.OnRowInserted(e);

			if (e.Row.Table.TableName == PARENT_TABLE_NAME)
			{
				base.SetInteger(CHILD_TABLE_NAME, "gate_event_expression_id", ID);
			}
		}

		protected override void OnLoaded(string strTableName)
		{
			if (strTableName == PARENT_TABLE_NAME)
			{
				Fill("SELECT * FROM " + CHILD_TABLE_NAME + " WHERE gate_event_expression_id = " + ID, CHILD_TABLE_NAME);

				if (IsDerivedTableEmpty(CHILD_TABLE_NAME))
				{			
					base.SetInteger(CHILD_TABLE_NAME, "gate_event_expression_id", ID);
				}
			}

			base.OnLoaded(strTableName);
		}
	}
}
