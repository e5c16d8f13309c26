using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Privitix.DAO;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// Imports the template documents that TemplateExporter wrote to the folder
    /// ("&lt;prefix&gt; yyyy-MM-dd HHmmss.xml", or .zip holding it) and that are newer than the last
    /// import recorded under the storage's first archive GUID, oldest first, in one transaction.
    /// User, period and licences do not apply to template objects.
    /// </summary>
    public class TemplateArchiveImporter : ArchiveImporter
    {
        private string m_strFolder;
        private string m_strFilePrefix;

        public TemplateArchiveImporter(string strFolder, string strFilePrefix)
        {
            m_strFolder = strFolder;
            m_strFilePrefix = strFilePrefix;
        }

        public override ImportOutcome Import(string strSingleUsername, IStorage storage, DateTime start, DateTime end, bool useLicenses, ImportProgress progress)
        {
            LoadMetadata(storage);

            TemplateImportStateManager states = new TemplateImportStateManager();
            string strGuid = m_guidFile.Items[0];
            DateTime dtLast = states.GetLastImportedDate(strGuid, m_strFolder);

            // Names sort by their time, so the names after the one the last import time gives
            // are the new files.
            string strLastImported = m_strFilePrefix + " " + dtLast.ToString(ArchivingIO.TIMESTAMP_FORMAT, CultureInfo.InvariantCulture);
            List<string> listNewFiles = storage.GetFileList(m_strFolder);
            listNewFiles.RemoveAll(delegate(string x) { return string.CompareOrdinal(ArchivingIO.GetForename(x), strLastImported) <= 0; });
            listNewFiles.Sort(StringComparer.Ordinal);

            progress.InitSection(listNewFiles.Count, "Importing " + m_strFolder);

            ImportOutcome outcome = ImportOutcome.NotImported;
            using (AutoTransaction t = new AutoTransaction())
            {
                foreach (string strFile in listNewFiles)
                {
                    if (strFile.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        outcome |= m_ImportDocument(strFile, storage);
                    }
                    else
                    {
                        outcome |= ImportFromTemporaryUnzippedFiles(strFile, m_ImportDocument);
                    }
                    progress.Step(1, "Imported " + strFile);
                }

                // A direct storage keeps no state: its files are read again on every run.
                if (!(storage is DirectStorage) && listNewFiles.Count > 0)
                {
                    string strNewest = ArchivingIO.GetForename(listNewFiles[listNewFiles.Count - 1]);
                    DateTime dtNewest = DateTime.ParseExact(strNewest.Substring(strNewest.Length - ArchivingIO.TIMESTAMP_FORMAT.Length),
                        ArchivingIO.TIMESTAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                    if (dtNewest > dtLast)
                        states.UpdateLastImportedDate(strGuid, m_strFolder, dtNewest);
                }

                t.Commit();
            }
            return outcome;
        }

        private ImportOutcome m_ImportDocument(string strFile, IStorage storage)
        {
            storage.ReadStream(strFile, delegate(Stream stream)
            {
                new Privitix.Templating.TemplateImporter().Import(stream);
            });
            return ImportOutcome.Imported;
        }
    }
}
