using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Writers;

namespace WelmeRel.Archiving.Export.DAO
{
    internal class ArchivingRuleReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Set by each query method before Execute, since GetSqlCommand returns whatever was set
        /// last.
        /// </summary>
        private string m_strSQL;

        protected override string GetSqlCommand() { return m_strSQL; }

        /// <summary>
        /// The rules of the kind with their application tags, by ID.
        /// </summary>
        public List<ArchivingRule> GetByKind(ArchivingRuleKind kind)
        {
            List<ArchivingRule> listRules = new List<ArchivingRule>();
            ArchivingRule rule = null;
            // The LEFT JOINs keep rules without tags; such a rule gets a single row with a null
            // tag_id.
            m_strSQL = "SELECT r.archiving_rule_id, r.start_date, r.target_path, r.target_format, r.compressed, rt.tag_id, t.tag_name"
                + " FROM archiving_rule r"
                + " LEFT JOIN archiving_rule_application_tag rt ON rt.archiving_rule_id = r.archiving_rule_id"
                + " LEFT JOIN tag t ON t.tag_id = rt.tag_id"
                + " WHERE r.kind = ? ORDER BY r.archiving_rule_id";
            // One row per rule and tag: a rule's rows follow each other.
            foreach (IDataReader dr in Execute(kind.ToString()))
            {
                int iRuleID = GetInteger(dr, "archiving_rule_id");
                // A change of ID starts a new rule. This relies on the ORDER BY, since without it
                // one rule could be split into several entries.
                if (rule == null || rule.ID != iRuleID)
                {
                    rule = new ArchivingRule();
                    rule.ID = iRuleID;
                    rule.Kind = kind;
                    rule.StartDate = GetUTCDateTime(dr, "start_date");
                    // Format names match ArchiveFormat ignoring case. An unknown name makes
                    // Enum.Parse throw.
                    rule.Target = new ArchivingTarget(GetString(dr, "target_path"),
                        (ArchiveFormat)Enum.Parse(typeof(ArchiveFormat), GetString(dr, "target_format"), true));
                    rule.IsCompressed = GetBool(dr, "compressed");
                    listRules.Add(rule);
                }
                if (!IsDBNull(dr, "tag_id"))
                    rule.ApplicationTags[GetInteger(dr, "tag_id")] = GetString(dr, "tag_name");
            }
            return listRules;
        }
    }
}
