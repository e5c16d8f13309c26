using System.Collections.Generic;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Writers;

namespace WelmeRel.Archiving.Export
{
    /// <summary>
    /// Exports the archives of an archiving factory to a storage under a rule.
    /// </summary>
    public interface IArchiveExporter
    {
        void Export(IEnumerable<IArchive> archives, IArchiveWriter writer, IStorage storage, ArchivingRule rule, Progress progress);
    }
}
