using System.Collections.Generic;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// A rule that imports archived data into the applications behind its application tags
    /// (table import_rule, tags in import_rule_application_tag).
    /// </summary>
    public class ImportRule
    {
        private List<int> m_listApplicationTagIDs = new List<int>();

        public int ID { get; set; }

        public List<int> ApplicationTagIDs
        {
            get { return m_listApplicationTagIDs; }
        }
    }
}
