/*
 * Reads and writes a job_template row through the base item's typed accessors. LoadByName prefers
 * a template of the given name owned by the given application, falls back to that name in any
 * application, and throws NotFoundException when neither exists.
 */
using System;
using System.Text;
using Privitix.DAO;

namespace WelmeRel.Dispatch.DAO
{
	public class JobTemplateDAO  : DAOItem
	{
		private static readonly string TEMPLATE_TABLE = "job_template";

		public JobTemplateDAO() : base(TEMPLATE_TABLE)
		{
		}

		public string TemplateName
		{
			get
			{
				return base.GetString(TEMPLATE_TABLE, "job_template_name");
			}
			set
			{
				base.SetString(TEMPLATE_TABLE, "job_template_name", value);
			}
		}

		public int ApplicationID
		{
			get
			{
				return base.GetInteger(TEMPLATE_TABLE, "application_id");
			}
			set
			{
				base.SetInteger(TEMPLATE_TABLE, "application_id", value);
			}
		}

		public override void LoadByID(int iID)
		{
			Fill("SELECT * FROM " + TEMPLATE_TABLE + " WHERE job_template_id = " + iID);
		}

		public void LoadByName(int iApplicationID, string strName)
		{
			// Example: name 'Delivery' with application 7 but no such row for 7 counts 0, so the
			// select below drops the application filter.
			bool bAppSpecific = Convert.ToInt32(ExecuteScalar("SELECT COUNT(job_template_id) FROM " + TEMPLATE_TABLE + " WHERE job_template_name = '" + EscapeString(strName) + "' AND application_id = " + iApplicationID)) > 0;

			string strSQL = "SELECT * FROM " + TEMPLATE_TABLE + " WHERE job_template_name = '" + EscapeString(strName) + "' " +
				(bAppSpecific ? "AND application_id = " + iApplicationID : string.Empty);

			Fill(strSQL, TEMPLATE_TABLE);

			if (IsBaseEmpty)
			{
				throw new NotFoundException("Job template '" + strName + "' does not exist");
			}
		}
	}
}
