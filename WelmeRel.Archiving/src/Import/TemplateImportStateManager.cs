using System;
using WelmeRel.Archiving.Import.DAO;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// Up to when (UTC, the time in the file names) the files of a folder have been imported,
    /// per source archive GUID (table archiving_import_state).
    /// </summary>
    public class TemplateImportStateManager
    {
        /// <summary>
        /// DateTime.MinValue when nothing was imported yet.
        /// </summary>
        public DateTime GetLastImportedDate(string strGuid, string strFolder)
        {
            return new ImportStateDAO().GetLastImported(strGuid, strFolder);
        }

        public void UpdateLastImportedDate(string strGuid, string strFolder, DateTime dtLastImported)
        {
            new ImportStateDAO().SetLastImported(strGuid, strFolder, dtLastImported.Kind == DateTimeKind.Local ? dtLastImported.ToUniversalTime() : dtLastImported);
        }
    }
}
