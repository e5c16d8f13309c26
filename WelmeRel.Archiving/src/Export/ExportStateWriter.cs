using System;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Export.DAO;

namespace WelmeRel.Archiving.Export
{
    /// <summary>
    /// Records which items a rule has exported (table archiving_rule_export_state): one row per
    /// rule, item ID and item type with the revision exported and the export time (UTC).
    /// </summary>
    public class ExportStateWriter
    {
        /// <summary>
        /// Records the archive as exported now, successfully, for the rule. Runs in the caller's
        /// transaction, if any.
        /// </summary>
        public void Update(ArchivingRule rule, IArchive archive)
        {
            new ExportStateDAO().Update(rule.ID, archive.ArchiveID, archive.GetType().FullName, archive.Revision, DateTime.UtcNow);
        }
    }
}
