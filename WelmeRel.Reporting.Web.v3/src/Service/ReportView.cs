using System;
using Privitix.Serialization;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.Web.v3.Service
{
    /// <summary>
    /// A report as the reporting service lists it.
    /// </summary>
    [Serialize]
    public class ReportView
    {
        public ReportView()
        {
        }

        public ReportView(Report report)
        {
            ID = report.ID;
            Name = report.Name;
            Description = report.Description;
            ApplicationID = report.ApplicationID;
            ReportDefinitionID = report.ReportDefinitionID;
            ReportDefinitionName = report.ReportDefinitionName;
            CanEdit = report.CanEdit;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize]
        public int ApplicationID { get; set; }

        [Serialize]
        public int ReportDefinitionID { get; set; }

        [Serialize]
        public string ReportDefinitionName { get; set; }

        /// <summary>
        /// True when the session may change the report (_CreateReport on its definition).
        /// </summary>
        [Serialize]
        public bool CanEdit { get; set; }
    }
}
