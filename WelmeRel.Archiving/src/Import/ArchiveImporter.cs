using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using WelmeRel.Archiving.Metafiles;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// Base of the importers: the storage and its metadata, and the reading of zipped files.
    /// </summary>
    public abstract class ArchiveImporter : IArchiveImporter
    {
        /// <summary>
        /// The storage being imported from (set by LoadMetadata).
        /// </summary>
        protected IStorage _storage = null;

        /// <summary>
        /// The storage's archive GUIDs (set by LoadMetadata).
        /// </summary>
        protected GuidFile m_guidFile = null;

        public abstract ImportOutcome Import(string strSingleUsername, IStorage storage, DateTime start, DateTime end, bool useLicenses, ImportProgress progress);

        /// <summary>
        /// Takes the storage to import from and reads its metadata.
        /// </summary>
        protected void LoadMetadata(IStorage storage)
        {
            _storage = storage;
            m_guidFile = GuidFile.Load(storage);
        }

        /// <summary>
        /// Unzips the zip file of the storage into a temporary folder and hands each file in it,
        /// in name order, to the import function together with a storage over that folder (the
        /// path is relative to it). The outcomes are OR-ed; the folder is deleted afterwards.
        /// </summary>
        protected ImportOutcome ImportFromTemporaryUnzippedFiles(string strFile, Func<string, IStorage, ImportOutcome> importFile)
        {
            ImportOutcome outcome = ImportOutcome.NotImported;
            string strTempFolder = Path.Combine(Path.GetTempPath(), "WelmeRelArchiving-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(strTempFolder);
            try
            {
                _storage.ReadStream(strFile, delegate(Stream stream)
                {
                    using (ZipFile zip = ZipFile.Read(stream))
                    {
                        zip.ExtractAll(strTempFolder, ExtractExistingFileAction.OverwriteSilently);
                    }
                });

                List<string> listFiles = new List<string>();
                foreach (string strTempFile in System.IO.Directory.GetFiles(strTempFolder, "*", SearchOption.AllDirectories))
                    listFiles.Add(strTempFile.Substring(strTempFolder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
                listFiles.Sort(StringComparer.Ordinal);

                Storage folderTarget = new Storage(strTempFolder);
                foreach (string strTempFile in listFiles)
                    outcome |= importFile(strTempFile, folderTarget);
            }
            finally
            {
                System.IO.Directory.Delete(strTempFolder, true);
            }
            return outcome;
        }
    }
}
