using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Removes the reports of a deleted report definition (with their schedules and jobs) and the
	/// queries of its scope.
	/// </summary>
	[Loadable(Installable = true, Description = "Remove the reports of a report definition")]
	public class RemoveReportDefinitionCmdExe : OutgoingSystemCmd
	{
		private int m_iReportDefinitionID;

		public override void Begin() { }
		public override void Rollback() { }
		public override string Name { get { return RemoveReportDefinitionCmdBuilder._NAME; } }
		public override string Namespace { get { return "WelmeRel"; } }
		public override bool RequiresAck { get { return false; } }
		public override QueueExecuteMode QueueExecuteMode { get { return QueueExecuteMode.ForceAsync; } }

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				if (frval.IsName("ReportDefinitionID"))
					int.TryParse(frval.Value, out m_iReportDefinitionID);
			}
		}

		public override void Commit()
		{
			ReportDefinitionWriter definition = new ReportDefinitionWriter();
			definition.LoadByID(m_iReportDefinitionID);
			using (AutoTransaction transaction = new AutoTransaction())
			{
				// The list has marked the definition deleted, and the readers skip deleted definitions: it reads as
				// live again while its reports are removed, since a report's removal (the user action's copy of the
				// report, ReportWriter.ExportObjectDataXML) looks its definition up.
				definition.Deleted = false;
				definition.Update();
				foreach (Report report in new List<Report>(new ReportReader().GetByReportDefinition(m_iReportDefinitionID)))
				{
					ReportWriter.CancelScheduling(report.ID);
					ReportWriter writer = new ReportWriter();
					writer.LoadByID(report.ID);
					writer.Remove();
					writer.Update();
				}
				definition.Deleted = true;
				definition.Update();
				transaction.Commit();
			}

			definition.ClearRevisions(m_iReportDefinitionID);
			if (!string.IsNullOrEmpty(definition.ScopeID))
				new QueryWriter().DeleteScope(definition.ScopeID);
			base.Commit();
		}
	}
}
