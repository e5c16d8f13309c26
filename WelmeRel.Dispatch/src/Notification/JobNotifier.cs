/*
 * A notifier that turns a resolved job expression into assignment changes. Notify resolves the
 * configured variable, expects '<jobid>_<action>', loads that job and compares the action with the
 * stored accept, start and finish words. Depending on the first assignment's worker and state, it
 * uses JobWriter to make the sender the worker and to move the state to Pending, Started or
 * Finished. The variable name and the three words are stored through JobNotifierDAO and carried
 * through XML export and import.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Text;
using WelmeRel.Dispatch.Notification.DAO;
using WelmeRel.Online.Notification;

namespace WelmeRel.Dispatch.Notification
{
	[LoadableAttribute(Installable=true, Description="Job notifier.")]
	public class JobNotifier : Notifier
	{
		public JobNotifier() : base()
		{
			SetDaoObject(new JobNotifierDAO());
		}

		#region Notifier

		public override string NotifierTypeName
		{
			get
			{
				return "NOTIFIER_TYPE_NAME_JOB";
			}
		}

		public override string VirtualASCXFilePath
		{
			get
			{
				return "~/WebControls/Notifiers/JobNotifierControl.ascx";
			}
		}

		public override string ModuleName
		{
			get
			{
				return "Dispatch";
			}
		}

		public override List<TemplateVariable> VariableDependencies
		{
			get
			{
				return new List<TemplateVariable>();
			}
		}

		private JobNotifierDAO DAO
		{
			get
			{
				return ((JobNotifierDAO)DaoBaseObject);
			}
		}

		public string Variable
		{
			get
			{
				return DAO.Variable;
			}
			set
			{
				DAO.Variable = value;
			}
		}

		public string AcceptValue
		{
			get
			{
				return DAO.AcceptValue;
			}
			set
			{
				DAO.AcceptValue = value;
			}
		}
			
		public string StartValue
		{
			get
			{
				return DAO.StartValue;
			}
			set
			{
				DAO.StartValue = value;
			}
		}

		public string FinishValue
		{
			get
			{
				return DAO.FinishValue;
			}
			set
			{
				DAO.FinishValue = value;
			}
		}

		public override void Notify(NotificationContext context)
		{
			if (context != null && context.TemplateResolver != null)
			{
				TemplateVariable variable = context.TemplateResolver.Resolve(null, Variable);

				if (variable != null && variable.Value != null)
				{
					string strExpression = variable.Value;
					// Example: '15_start' splits into 15 and 'start'; a value with no underscore,
					// or with two, has another length and is ignored.
					string[] arrExpression = strExpression.Split('_');

					if (arrExpression.Length == 2)
					{
						// A non-numeric id is read as 0 and ignored.
						int iJobID;
						int.TryParse(arrExpression[0], out iJobID);
						string strAction = arrExpression[1];

						if (iJobID > 0 && !string.IsNullOrEmpty(strAction))
						{
							JobReader reader = new JobReader();
							List<Job> lstJobs = new List<Job>(reader.GetJobs(new int[]{iJobID}));
							Job job = lstJobs.Count > 0 ? lstJobs[0] : null;

							if (job == null)
							{
								return;
							}

							JobAssignment assignment = job.Assignments[0];

							JobWriter writer = new JobWriter();

							// Accepting works only on a Queued assignment and makes the sender its
							// worker, with state Pending.
							if (strAction == AcceptValue)
							{
								if (assignment.State == JobAssignmentState.Queued)
								{
									// SetWorker runs before SetState, and each loads and updates
									// the assignment on its own.
									writer.SetWorker(assignment.ID, context.Sender);
									writer.SetState(assignment.ID, JobAssignmentState.Pending);
								}
							}
							else if (strAction == StartValue)
							{
								// Starting is allowed on an unassigned Queued assignment, which
								// the sender then takes, or on the sender's own Pending one, where
								// SetWorker rewrites the same worker.
								if ((assignment.Worker.Id == 0 && assignment.State == JobAssignmentState.Queued) ||
									(assignment.Worker.Id == context.Sender && assignment.State == JobAssignmentState.Pending))
								{
									writer.SetWorker(assignment.ID, context.Sender);
									writer.SetState(assignment.ID, JobAssignmentState.Started);
								}
							}
							else if (strAction == FinishValue )
							{
								// Only the sender's own Pending or Started assignment can be
								// finished; the worker is left unchanged.
								if (assignment.Worker.Id == context.Sender && (assignment.State == JobAssignmentState.Pending ||
									assignment.State == JobAssignmentState.Started))
								{
									writer.SetState(assignment.ID, JobAssignmentState.Finished);
								}
							}
						}
					}
				}
			}
		}

		public override bool Equals(object obj)
		{
			// Hash codes come from the four strings joined together, so 'ab' plus 'c' and 'a' plus
			// 'bc' give the same text and compare equal.
			return (obj is JobNotifier && obj.GetHashCode().Equals(GetHashCode()));
		}

		public override int GetHashCode()
		{
			string strHash = Variable + AcceptValue + StartValue + FinishValue;
			return strHash.GetHashCode();
		}

		public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			base.ExportObjectDataXML (writer, context);

			writer.WriteValue("Variable", Variable);
			writer.WriteValue("AcceptValue", AcceptValue);
			writer.WriteValue("StartValue", StartValue);
			writer.WriteValue("FinishValue", FinishValue);
		}

		public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			base.ImportObjectDataXML (node, context);

			Variable = node.ReadValue<string>("Variable");
			AcceptValue = node.ReadValue<string>("AcceptValue");
			StartValue = node.ReadValue<string>("StartValue");
			FinishValue = node.ReadValue<string>("FinishValue");
		}

		#endregion
	}
}
