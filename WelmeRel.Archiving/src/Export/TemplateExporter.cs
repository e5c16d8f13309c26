using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ionic.Zip;
using NLog;
using Privitix.DAO;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Metafiles;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Writers;

namespace WelmeRel.Archiving.Export
{
    /// <summary>
    /// Exports template archives (TemplateArchive): the archived objects, with what they refer
    /// to, as one template document (Privitix.Templating) per run, named
    /// "&lt;prefix&gt; yyyy-MM-dd HHmmss.xml" (UTC) in the folder, zipped when the rule asks for it.
    /// Each archive is recorded as exported for the rule. The writer is not used: the format is
    /// always the template document.
    /// </summary>
    public class TemplateExporter : IArchiveExporter
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private string m_strFolderName;
        private string m_strFilePrefix;

        public TemplateExporter(string strFolderName, string strFilePrefix)
        {
            m_strFolderName = strFolderName;
            m_strFilePrefix = strFilePrefix;
        }

        public virtual void Export(IEnumerable<IArchive> archives, IArchiveWriter writer, IStorage storage, ArchivingRule rule, Progress progress)
        {
            try
            {
                List<TemplateArchive> listArchives = new List<TemplateArchive>();
                foreach (IArchive archive in archives)
                    listArchives.Add((TemplateArchive)archive);

                progress.InitSection(listArchives.Count, "Exporting " + m_strFolderName);

                List<BOItem> listItems = new List<BOItem>();
                foreach (TemplateArchive archive in listArchives)
                {
                    BOItem item = (BOItem)BOBase.CreateObject(archive.Template.ObjectType);
                    item.LoadByID(archive.Template.ObjectID);
                    listItems.Add(item);
                }

                if (listItems.Count > 0)
                {
                    string strFileName = m_strFilePrefix + " " + DateTime.UtcNow.ToString(ArchivingIO.TIMESTAMP_FORMAT, CultureInfo.InvariantCulture) + ".xml";
                    using (MemoryStream streamData = new MemoryStream())
                    {
                        new Privitix.Templating.TemplateExporter(listItems).Export(streamData);

                        // The export states are committed only once the file is saved.
                        using (AutoTransaction t = new AutoTransaction())
                        {
                            foreach (TemplateArchive archive in listArchives)
                            {
                                new ExportStateWriter().Update(rule, archive);
                                progress.Step(1, "Exported " + archive.Template.ObjectType + " ID=" + archive.ArchiveID);
                            }

                            if (!rule.IsCompressed)
                            {
                                using (StreamWriter file = storage.GetStreamWriter(storage.EnsurePath(m_strFolderName, strFileName), false))
                                {
                                    streamData.WriteTo(file.BaseStream);
                                    file.Flush();
                                }
                            }
                            else
                            {
                                // The zip holds the .xml under its own name.
                                string strZipName = Path.GetFileNameWithoutExtension(strFileName) + ".zip";
                                using (StreamWriter file = storage.GetStreamWriter(storage.EnsurePath(m_strFolderName, strZipName), false))
                                {
                                    using (ZipFile zip = new ZipFile())
                                    {
                                        zip.AddEntry(strFileName, streamData.ToArray());
                                        zip.Save(file.BaseStream);
                                    }
                                    file.Flush();
                                }
                            }
                            t.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                progress.Error = ex;
                throw;
            }
            finally
            {
                FinalizeExport(storage, progress);
            }
        }

        /// <summary>
        /// Ends the export of the folder, after success or failure: importers key their state by
        /// the storage's first archive GUID, so a storage that has none yet gets one; the progress
        /// gets its last section.
        /// </summary>
        protected void FinalizeExport(IStorage storage, Progress progress)
        {
            progress.InitSection(1, "Finishing the export of " + m_strFolderName);

            GuidFile guids = GuidFile.Load(storage);
            if (guids.Items.Count == 0)
            {
                guids.Items.Add(Guid.NewGuid().ToString());
                guids.Save(storage);
            }

            if (progress.Error != null)
                progress.Step(1, "Export of " + m_strFolderName + " failed: " + progress.Error.Message);
            else
                progress.Step(1, "Export of " + m_strFolderName + " finished");
        }
    }
}
