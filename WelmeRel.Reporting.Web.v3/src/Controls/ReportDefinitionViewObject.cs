/*
 * Wraps a ReportDefinition as a read-only view object for display. Most properties pass straight
 * through, while the ReadOnly flag drives both the Type label and the sort value.
 */
using System;
using WelmeRel.Reporting.v3;
using Privitix.DAO;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class ReportDefinitionViewObject
    {
        private ReportDefinition reportDefinition;
        public ReportDefinitionViewObject(ReportDefinition reportDefinition)
        {
            this.reportDefinition = reportDefinition; 
        }

        public int ID
        {
            get
            {
                return reportDefinition.ID;
            }
        }

        public string Name{
            get
            {
                return reportDefinition.Name;
            }
        }

        public string Description
        {
            get
            {
                return reportDefinition.Description;
            }
        }

        public string Type
        {
            get
            {
                return reportDefinition.ReadOnly ? "Template" : "User Defined";
            }
        }

        /// <summary>
        /// Read-only definitions show as "Template" with 1, and all others show as "User Defined"
        /// with 0. An ascending sort on Ordinal therefore lists user-defined reports before
        /// templates.
        /// </summary>
        public int Ordinal
        {
            get
            {
                return reportDefinition.ReadOnly ? 1 : 0; 
            }
        }

        public string State
        {
            get
            {
                return reportDefinition.State;
            }
        }
    }
}
