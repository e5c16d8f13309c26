using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Archiving.Import.DAO
{
    internal class ImportRuleReaderDAO : DAOReaderBase
    {
        private string m_strSQL;

        protected override string GetSqlCommand() { return m_strSQL; }

        public List<ImportRule> GetAll()
        {
            List<ImportRule> listRules = new List<ImportRule>();
            ImportRule rule = null;
            // The LEFT JOIN keeps rules without tags; for them no tag ID is added.
            m_strSQL = "SELECT r.import_rule_id, rt.tag_id FROM import_rule r"
                + " LEFT JOIN import_rule_application_tag rt ON rt.import_rule_id = r.import_rule_id"
                + " ORDER BY r.import_rule_id";
            // One row per rule and tag: a rule's rows follow each other.
            foreach (IDataReader dr in Execute())
            {
                int iRuleID = GetInteger(dr, "import_rule_id");
                // Rows of one rule are merged only while adjacent, which the ORDER BY ensures.
                if (rule == null || rule.ID != iRuleID)
                {
                    rule = new ImportRule();
                    rule.ID = iRuleID;
                    listRules.Add(rule);
                }
                if (!IsDBNull(dr, "tag_id"))
                    rule.ApplicationTagIDs.Add(GetInteger(dr, "tag_id"));
            }
            return listRules;
        }
    }
}
