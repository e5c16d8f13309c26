/*
 * Writes jobs and their assignments through one DataSet holding the job, job_assignment and
 * job_assignment_state tables. Each public method clears and refills the tables it needs, changes
 * rows, then calls Update. New rows get negative temporary ids, and the FK_job_assignment relation
 * ties assignments to their job row. Each state change made through the private SetState, and each
 * newly inserted assignment through OnRowInserted, appends a job_assignment_state row that records
 * the state and its time. AddJob returns the job id read from the job row after Update.
 */
using System;
using System.Data;
using System.Data.Common;
using Privitix.DAO;

namespace WelmeRel.Dispatch.DAO
{
	public class JobWriterDAO : DAOBase
	{
		private static readonly string JOB_TABLE = "job";
		private static readonly string ASSIGNMENT_TABLE = "job_assignment";
		private static readonly string ASSIGNMENT_STATE_TABLE = "job_assignment_state";

		public JobWriterDAO() : base(JOB_TABLE)
		{
			AddTable(ASSIGNMENT_TABLE);
			AddTable(ASSIGNMENT_STATE_TABLE);

			// A seed and step of -1 number new rows -1, -2 and so on, so they cannot collide with
			// stored positive ids before the insert.
			base.DataSet.Tables[JOB_TABLE].Columns["job_id"].AutoIncrement = true;
			base.DataSet.Tables[JOB_TABLE].Columns["job_id"].AutoIncrementSeed = -1;
			base.DataSet.Tables[JOB_TABLE].Columns["job_id"].AutoIncrementStep = -1;

			base.DataSet.Tables[ASSIGNMENT_TABLE].Columns["job_assignment_id"].AutoIncrement = true;
			base.DataSet.Tables[ASSIGNMENT_TABLE].Columns["job_assignment_id"].AutoIncrementSeed = -1;
			base.DataSet.Tables[ASSIGNMENT_TABLE].Columns["job_assignment_id"].AutoIncrementStep = -1;

			base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].Columns["job_assignment_state_id"].AutoIncrement = true;
			base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].Columns["job_assignment_state_id"].AutoIncrementSeed = -1;
			base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].Columns["job_assignment_state_id"].AutoIncrementStep = -1;

			// The relation creates a constraint whose default update rule cascades, so a change of
			// a job row's job_id is carried into its assignment rows.
			base.DataSet.Relations.Add("FK_job_assignment", base.DataSet.Tables[JOB_TABLE].Columns["job_id"], base.DataSet.Tables[ASSIGNMENT_TABLE].Columns["job_id"]);
		}

		public int AddJob(Job job, long iStartLocationID, long iEndLocationID, int iApplicationID)
		{
            int jobId = job.ID;

			// Rows left from an earlier call on this instance are dropped; assignments go first
			// because they reference job rows.
			base.DataSet.Tables[ASSIGNMENT_TABLE].Clear();
			base.DataSet.Tables[JOB_TABLE].Clear();

            //If the job already exist we must fetch the old job.
            if (jobId > 0)
            {
			    // A positive id loads the stored job and all its assignments so the setters below
			    // update them; zero or a negative id leaves both tables empty.
			    Fill("SELECT * FROM " + JOB_TABLE + " WHERE job_id = " + jobId, JOB_TABLE);
                Fill("SELECT * FROM " + ASSIGNMENT_TABLE + " WHERE job_id = " + jobId, ASSIGNMENT_TABLE);
            }

			// These setters write the base row, which is added to the table below only when no
			// stored job was loaded.
			base.SetString("job_name", job.Name);
			base.SetString("job_description", job.Description);
			base.SetString("template_name", job.TemplateName );
			base.SetLong("start_location_id", iStartLocationID);
			base.SetLong("end_location_id", iEndLocationID);
			base.SetInteger("contact_id", 0);// Unused by Dispatch.
			base.SetInteger("user_id", job.UserID);
			base.SetInteger("application_id", iApplicationID);

			// An empty table means a new job, so the base row is added as an insert.
			if (base.DataSet.Tables[JOB_TABLE].Rows.Count == 0)
			{
				base.DataSet.Tables[JOB_TABLE].Rows.Add(BaseDataRow);
			}

			if (job.Assignments != null)
			{
				foreach (JobAssignment assignment in job.Assignments)
				{
					DataRow drAssignment = null;

                    // Id 0 marks a new assignment; any other id must match a row loaded for this
                    // job, and when FindRow yields null the assignment is skipped.
                    if (assignment.ID == 0)
                    {
					    drAssignment = base.DataSet.Tables[ASSIGNMENT_TABLE].NewRow();
                    }
                    else
                    {
                        drAssignment = base.FindRow(ASSIGNMENT_TABLE, delegate(DataRow dr)
                        {
                            return base.GetInteger("job_assignment_id", dr) == assignment.ID;
                        });

                        // A changed state is written here with its time and a history row, so the
                        // state check further down sees no difference and does not stamp it again.
                        SetState(drAssignment, assignment.ID, assignment.State);
                    }
					
					if (drAssignment != null)
					{
						// For a new job this is the job row's negative temporary id.
						base.SetInteger(drAssignment, "job_id", base.GetInteger(JOB_TABLE, "job_id"));

						// A negative worker id leaves user_id as it is.
						if (assignment.Worker.Id >= 0)
						{
							base.SetIntegerNull(drAssignment, "user_id", assignment.Worker.Id);
						}

						base.SetUtcDateTime(drAssignment, "start_time", assignment.StartTime);
						base.SetUtcDateTime(drAssignment, "end_time", assignment.EndTime);
						base.SetIntegerNull(drAssignment, "reminder_seconds", assignment.ReminderSec);

						// A new row has a null state, so it always gets a state and
						// state_modified_date here; OnRowInserted copies them into the history
						// table.
						if (drAssignment.IsNull("state") || base.GetInteger("state", drAssignment) != (int)assignment.State)
						{
							base.SetUtcDateTime(drAssignment, "state_modified_date", DateTime.UtcNow);
							base.SetInteger(drAssignment, "state", (int)assignment.State);
						}

						base.SetUtcDateTime(drAssignment, "modified", DateTime.UtcNow);

						// Only newly created, still detached rows are added; rows found by FindRow
						// are already in the table.
						if (drAssignment.RowState == DataRowState.Detached)
						{
							base.DataSet.Tables[ASSIGNMENT_TABLE].Rows.Add(drAssignment);
						}
					}
				}
			}

			// Property containers are saved after Update for every assignment in the list,
			// including any that FindRow did not match.
			Update();

            Privitix.Directory.PropertyManager pm = new Privitix.Directory.PropertyManager();
            if (job.Assignments != null)
            {
                foreach (JobAssignment assignment in job.Assignments)
                {
                    pm.SavePropertyContainer(assignment);
                }
            }

			return base.GetInteger(JOB_TABLE, "job_id");
		}

		/// <summary>
		/// Only the job row is loaded and deleted; an id with no row does nothing.
		/// </summary>
		public void RemoveJob(int iJobID)
		{
			base.DataSet.Tables[ASSIGNMENT_TABLE].Clear();
			base.DataSet.Tables[JOB_TABLE].Clear();

			Fill("SELECT * FROM " + JOB_TABLE + " WHERE job_id = " + iJobID, JOB_TABLE);

			if (IsBaseEmpty == false)
			{
				BaseDataRow.Delete();
				Update();
			}
		}

		/// <summary>
		/// The job row is loaded through the join next to the assignment; nothing is written for an
		/// id of 0 or less or unless exactly one assignment matches.
		/// </summary>
		public void SetWorker(int iJobAssignmentID, int iWorkerID)
		{
			if (iJobAssignmentID > 0)
			{
				base.DataSet.Tables[ASSIGNMENT_TABLE].Clear();
				base.DataSet.Tables[JOB_TABLE].Clear();

				Fill("SELECT j.* FROM " + ASSIGNMENT_TABLE + " a JOIN job j ON j.job_id = a.job_id WHERE a.job_assignment_id = " + iJobAssignmentID, JOB_TABLE);
				Fill("SELECT * FROM " + ASSIGNMENT_TABLE + " WHERE job_assignment_id=" + iJobAssignmentID, ASSIGNMENT_TABLE);

				if (base.DataSet.Tables[ASSIGNMENT_TABLE].Rows.Count == 1)
				{
					DataRow drAssignment = base.DataSet.Tables[ASSIGNMENT_TABLE].Rows[0];
					base.SetInteger(drAssignment, "user_id", iWorkerID);
					base.SetUtcDateTime(drAssignment, "modified", DateTime.UtcNow);

					Update();
				}
			}
		}

		/// <summary>
		/// Loads rows the same way as SetWorker; the private overload adds no history row when the
		/// state is already the requested one.
		/// </summary>
		public void SetState(int iJobAssignmentID, JobAssignmentState state)
		{
			if (iJobAssignmentID > 0)
			{
				base.DataSet.Tables[ASSIGNMENT_TABLE].Clear();
				base.DataSet.Tables[JOB_TABLE].Clear();

                Fill("SELECT j.* FROM " + ASSIGNMENT_TABLE + " a JOIN job j ON j.job_id = a.job_id WHERE a.job_assignment_id = " + iJobAssignmentID, JOB_TABLE);
                Fill("SELECT * FROM " + ASSIGNMENT_TABLE + " WHERE job_assignment_id=" + iJobAssignmentID, ASSIGNMENT_TABLE);

                if (base.DataSet.Tables[ASSIGNMENT_TABLE].Rows.Count == 1)
				{
					DataRow drAssignment = base.DataSet.Tables[ASSIGNMENT_TABLE].Rows[0];

					SetState(drAssignment, iJobAssignmentID, state);

					Update();
				}
			}
		}

		/// <summary>
		/// Acts only when the state is unset or differs. It stamps state_modified_date and modified
		/// with one shared time and queues a history row with the same time. Example: assignment 12
		/// going from Pending to Started gets state Started and a row (12, now, Started); Started
		/// to Started changes nothing.
		/// </summary>
		private void SetState(DataRow drJob, int iJobAssignmentID, JobAssignmentState state)
		{
			if (drJob != null && iJobAssignmentID > 0 &&  (drJob.IsNull("state") || base.GetInteger("state", drJob) != (int)state))
			{
				DateTime modifiedDate = DateTime.UtcNow;

				base.SetUtcDateTime(drJob, "state_modified_date", modifiedDate);
				base.SetInteger(drJob, "state", (int)state);
				base.SetUtcDateTime(drJob, "modified", modifiedDate);

				DataRow drAssignmentState = base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].NewRow();
				base.SetInteger(drAssignmentState, "job_assignment_id", iJobAssignmentID);
				base.SetUtcDateTime(drAssignmentState, "modified_date", modifiedDate);
				base.SetInteger(drAssignmentState, "state", (int)state);
				base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].Rows.Add(drAssignmentState);
			}
		}

		/// <summary>
		/// After an assignment row is inserted, queues its first history row from the inserted
		/// row's id, state and state_modified_date.
		/// </summary>
		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			base.OnRowInserted(e);

			if (e.Row.Table.TableName == ASSIGNMENT_TABLE)
			{
				int iAssignmentID = base.GetInteger("job_assignment_id", e.Row);
				DateTime modifiedDate = base.GetUtcDateTime("state_modified_date", e.Row);
				int iState = base.GetInteger("state", e.Row);

				DataRow drAssignmentState = base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].NewRow();
				base.SetInteger(drAssignmentState, "job_assignment_id", iAssignmentID);
				base.SetUtcDateTime(drAssignmentState, "modified_date", modifiedDate);
				base.SetInteger(drAssignmentState, "state", iState);
				base.DataSet.Tables[ASSIGNMENT_STATE_TABLE].Rows.Add(drAssignmentState);
			}
		}
	}
}
