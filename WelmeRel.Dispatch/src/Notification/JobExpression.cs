/*
 * An event expression that matches when a tracked position is near a job the current user works
 * on. Evaluate takes the first job found within Tolerance of the message's position and decides
 * whether the position is nearer the start or the end. It matches when that side fits the
 * assignment's state. On a match it keeps '<jobid>_start' or '<jobid>_finish', which Resolve
 * returns as the JobExpression template variable. Tolerance is stored through JobExpressionDAO,
 * while the start and finish words are fixed.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Text;
using WelmeRel.Dispatch.Notification.DAO;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;

namespace WelmeRel.Dispatch.Notification
{
	[LoadableAttribute(
		Installable=true,
		Description="Job expression.")]
	public class JobExpression : EventExpression
	{
		private List<TemplateVariable> m_lstSupportedVariables = null;
		private string m_strJobExpression = null;

		public JobExpression()
		{
			SetDaoObject(new JobExpressionDAO());
		}

		#region EventExpression

		public override string Name
		{
			get
			{
				return "Job Expression";
			}
		}

		public override string VirtualASCXFilePath
		{
			get
			{
				return "~/WebControls/EventExpressions/JobExpressionControl.ascx";
			}
		}

		public override List<TemplateVariable> SupportedVariables
		{
			get
			{
				if (m_lstSupportedVariables == null)
				{
					m_lstSupportedVariables = new List<TemplateVariable>();
					m_lstSupportedVariables.Add(new TemplateVariable("JobExpression", string.Empty, typeof(string)));
				}

				return m_lstSupportedVariables;
			}
		}

		public override string MessageFieldLocaleKey
		{
			get
			{
				throw new NotImplementedException("The property - JobExpression.MessageFieldLocaleKey - is not implemented.");
			}
		}

		private JobExpressionDAO DAO
		{
			get
			{
				return ((JobExpressionDAO)DaoBaseObject);
			}
		}

		public string StartValue
		{
			get
			{
				return "start";
			}
		}

		public string FinishValue
		{
			get
			{
				return "finish";
			}
		}

		public int Tolerance
		{
			get
			{
				return DAO.Tolerance;
			}
			set
			{
				DAO.Tolerance = value;
			}
		}

		public override bool Evaluate(GateMessage gmToProcess)
		{
			bool bMatch = false;

			JobReader reader = new JobReader();
			int iAppID = Context.Evaluator.ApplicationID;

			Privitix.Geo.Position p = gmToProcess.TrackPoint.Position;

			// The break below means only the first job is examined; with no jobs the result stays
			// false and the value kept from an earlier call remains.
			foreach (Job job in reader.GetJobsByLocation(iAppID, p, Tolerance))
			{
				// Only the job's first assignment is checked.
				JobAssignment assignment = job.Assignments[0];
				int iJobID = job.ID;
				string strJobExpression = FinishValue;

				// Without an end location the position always counts as finish. Example: 40 to the
				// start and 120 to the end gives 'start'; equal distances give 'finish'.
				if (job.EndLocation.ID > 0)
				{
					double iToStartLocation = p.Distance(job.StartLocation.Position);
					double iToEndLocation = p.Distance(job.EndLocation.Position);

					if (iToStartLocation < iToEndLocation)
					{
						strJobExpression = StartValue;
					}
				}

				// The assignment's worker must be the context user, and the assignment must be
				// Pending near the start or Started near the end.
				if (assignment.Worker.Id == Context.User.ID && ((assignment.State == JobAssignmentState.Pending && strJobExpression == StartValue) || 
					(assignment.State == JobAssignmentState.Started && strJobExpression == FinishValue)))
				{
					bMatch = true;
					m_strJobExpression = iJobID + "_" + strJobExpression;
				}
				else
				{
					m_strJobExpression = null; // This EventExpression must start REALLY fresh!
				}

				break;
			}

			return bMatch;
		}

		public override TemplateVariable Resolve(TemplateParser p, string strVariable)
		{	
			TemplateVariable variable = null;

			if (string.Compare(strVariable, "JobExpression", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				variable = new TemplateVariable(strVariable, m_strJobExpression, typeof(string));
			}

			return variable;
		}

		public override bool Equals(object obj)
		{
			// Equality compares hash codes, which vary only with Tolerance because the start and
			// finish words are constant.
			return (obj is JobExpression && obj.GetHashCode().Equals(GetHashCode()));
		}

		public override int GetHashCode()
		{
			string strEqualsString = StartValue + FinishValue + Tolerance.ToString();
            return strEqualsString.GetHashCode();
		}

		public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			base.ExportObjectDataXML (writer, context);

			writer.WriteValue("Tolerance", Tolerance);
		}

		public override void ImportObjectDataXML(TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
		{
			base.ImportObjectDataXML (node, context);

			Tolerance = node.ReadValue<int>("Tolerance");
		}
		#endregion
	}
}
