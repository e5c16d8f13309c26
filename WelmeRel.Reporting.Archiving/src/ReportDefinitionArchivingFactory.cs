using WelmeRel.Archiving.Factories;
using WelmeRel.Archiving.Export;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.Archiving
{
	/// <summary>
	/// Reportdefinition archivingfactory.
	/// </summary>
	[Loadable(Description="Report Definition Archiving Factory", Installable = true)]
	public class ReportDefinitionArchivingFactory : TemplateArchivingFactory
	{
		/// <summary>
		/// Gets the data description.
		/// </summary>
		/// <value>The data description.</value>
		public override string DataDescription { get { return "ReportDefinitions"; } }

		/// <summary>
		/// Gets the execution order.
		/// </summary>
		/// <value>The execution order.</value>
		public override int ExecutionOrder { get { return 100; } }

		/// <summary>
		/// Gets the file prefix.
		/// </summary>
		/// <value>The file prefix.</value>
		public override string FilePrefix { get { return "ReportDefinition";  } }

		/// <summary>
		/// Gets the object types.
		/// </summary>
		/// <value>The object types.</value>
		public override string[] ObjectTypes
		{
			get
			{
				// The writer type's full name is used, so renaming or moving
				// ReportDefinitionWriter changes this value.
				return new[] { typeof(ReportDefinitionWriter).FullName };
			}
		}

		/// <summary>
		/// Gets the IDs of the report definitions that belong to the rule's applications.
		/// </summary>
		/// <returns>The object IDs.</returns>
		/// <param name="rule">Rule.</param>
		protected override IEnumerable<int> GetObjectIDs(ArchivingRule rule)
		{
			// The tag keys are turned into application IDs once, and the resulting list is reused
			// for every definition checked below.
			var applicationIDs = new List<int>(ApplicationTagReader.GetApplicationIDs(rule.ApplicationTags.Keys));
		
			// Every report definition is loaded and filtered in memory by IsInApplications with
			// "_CreateReport". Only the IDs of the matches are returned.
			return new List<ReportDefinition>(new ReportDefinitionReader().GetAll())
				.FindAll(x => IsInApplications(applicationIDs, "_CreateReport", x.ID))
				.ConvertAll(x => x.ID);
		}
	}
}
