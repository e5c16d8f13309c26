namespace WelmeRel.Archiving.Status
{
    /// <summary>
    /// Progress of an import (IArchiveImporter.Import).
    /// </summary>
    public class ImportProgress : Progress
    {
        public ImportProgress(int iSectionCount)
            : base(iSectionCount)
        {
        }
    }
}
