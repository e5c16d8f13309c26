/*
 * Adds a job_notifier child row to the notifier data, holding the variable name and the accept,
 * start and finish values, linked by notifier_id. A parent insert copies the parent id into the
 * child key. A parent load fills the child row, or only sets its key when none exists.
 */
using System.Text;
using System.Data.Common;
using WelmeRel.Online.Notification.DAO;

namespace WelmeRel.Dispatch.Notification.DAO
{
	public class JobNotifierDAO : NotifierDAOSQL
	{
		private readonly string CHILD_TABLE_NAME = "job_notifier";

		public JobNotifierDAO()
		{
			AddTable(CHILD_TABLE_NAME);

			// The false argument creates no constraint, so a child row may hold a notifier_id with
			// no matching parent row.
			base.DataSet.Relations.Add("job_notifier", base.DataSet.Tables[PARENT_TABLE_NAME].Columns["notifier_id"],
				base.DataSet.Tables[CHILD_TABLE_NAME].Columns["notifier_id"], false);
		}

		public string Variable
		{
			get
			{
				return base.GetString(CHILD_TABLE_NAME, "variable");
			}
			set
			{
				base.SetString(CHILD_TABLE_NAME, "variable", value);
			}
		}

		public string AcceptValue
		{
			get
			{
				return base.GetString(CHILD_TABLE_NAME, "accept_value");
			}
			set
			{
				base.SetString(CHILD_TABLE_NAME, "accept_value", value);
			}
		}

		public string StartValue
		{
			get
			{
				return base.GetString(CHILD_TABLE_NAME, "start_value");
			}
			set
			{
				base.SetString(CHILD_TABLE_NAME, "start_value", value);
			}
		}

		public string FinishValue
		{
			get
			{
				return base.GetString(CHILD_TABLE_NAME, "finish_value");
			}
			set
			{
				base.SetString(CHILD_TABLE_NAME, "finish_value", value);
			}
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			// base.OnRowInserted runs only for parent rows; after a child insert the child row is
			// instead reloaded from the database by the parent id.
			if (e.Row.Table.TableName == PARENT_TABLE_NAME)
			{
				base.OnRowInserted(e);

				base.SetInteger(CHILD_TABLE_NAME, "notifier_id", ID);
			}
			else if (e.Row.Table.TableName == CHILD_TABLE_NAME)
			{
				Fill("SELECT * FROM " + CHILD_TABLE_NAME + " WHERE notifier_id = " + ID, CHILD_TABLE_NAME);
			}
		}

		protected override void OnLoaded(string strTableName)
		{
			if (strTableName == PARENT_TABLE_NAME)
			{
				Fill("SELECT * FROM " + CHILD_TABLE_NAME + " WHERE notifier_id = " + ID, CHILD_TABLE_NAME);

				if (IsDerivedTableEmpty(CHILD_TABLE_NAME))
				{			
					base.SetInteger(CHILD_TABLE_NAME, "notifier_id", ID);
				}
			}

			base.OnLoaded(strTableName);
		}
	}
}
