using System;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.Command
{
	/// <summary>
	/// Removes the stored rows, checkpoints and scheduled processing of a deleted report data
	/// provider.
	/// </summary>
	[Loadable(Installable = true, Description = "Remove the data of a report data provider")]
	public class RemoveReportDataProviderCmdExe : OutgoingSystemCmd
	{
		private int m_iProviderID;

		public override void Begin() { }
		public override void Rollback() { }
		public override string Name { get { return RemoveReportDataProviderCmdBuilder._NAME; } }
		public override string Namespace { get { return "WelmeRel"; } }
		public override bool RequiresAck { get { return false; } }
		/// <summary>
		/// The sender gets no acknowledgement and the command always runs asynchronously.
		/// </summary>
		public override QueueExecuteMode QueueExecuteMode { get { return QueueExecuteMode.ForceAsync; } }

		/// <summary>
		/// Only the ProviderID value is read. A value that does not parse leaves the ID at 0.
		/// </summary>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				if (frval.IsName("ProviderID"))
					int.TryParse(frval.Value, out m_iProviderID);
			}
		}

		public override void Commit()
		{
			// Scheduling is cancelled for every application before the data is cleared.
			ReportDataProvider provider = new ReportDataProviderReader().GetByID(m_iProviderID);
			foreach (ApplicationBag application in new ApplicationReader().GetAll(0, -1))
			{
				if (provider.IsScheduled(application.ID, false))
					provider.CancelScheduling(application.ID);
			}
			// The range covers all stored data: from the earliest SQL Server datetime (1753-01-01)
			// to a hundred years ahead.
			provider.Clear(new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc), DateTime.UtcNow.AddYears(100));
			base.Commit();
		}
	}
}
