using System;
using System.Collections.Generic;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Export
{
    /// <summary>
    /// A rule that exports data of the applications behind its application tags to a target
    /// (table archiving_rule, tags in archiving_rule_application_tag).
    /// </summary>
    public class ArchivingRule
    {
        private Dictionary<int, string> m_dicApplicationTags = new Dictionary<int, string>();

        public int ID { get; set; }

        public ArchivingRuleKind Kind { get; set; }

        /// <summary>
        /// Data older than this (UTC) is not exported.
        /// </summary>
        public DateTime StartDate { get; set; }

        public ArchivingTarget Target { get; set; }

        /// <summary>
        /// Whether exported files are zipped.
        /// </summary>
        public bool IsCompressed { get; set; }

        /// <summary>
        /// The rule's application tags: tag ID to tag name.
        /// </summary>
        public Dictionary<int, string> ApplicationTags
        {
            get { return m_dicApplicationTags; }
        }

        /// <summary>
        /// ID of the status log entry of the run in progress (ArchivingReportManager.AddLog).
        /// </summary>
        public int CurrentStatusID { get; set; }
    }
}
