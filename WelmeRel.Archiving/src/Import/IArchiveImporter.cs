using System;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// Imports one kind of archived data from a storage.
    /// </summary>
    public interface IArchiveImporter
    {
        /// <summary>
        /// Imports the data new in the storage. strSingleUsername, when set, imports for that
        /// user alone; start and end bound the period imported; useLicenses lets the import take
        /// licences for what it adds. Importers use what applies to their data.
        /// </summary>
        ImportOutcome Import(string strSingleUsername, IStorage storage, DateTime start, DateTime end, bool useLicenses, ImportProgress progress);
    }
}
