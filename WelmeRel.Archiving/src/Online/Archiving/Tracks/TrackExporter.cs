using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ionic.Zip;
using WelmeRel.Archiving;
using WelmeRel.Archiving.Export;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Writers;

namespace WelmeRel.Online.Archiving.Tracks
{
    /// <summary>
    /// Exports tracks one at a time into the folder "Tracks" of each storage, one file a track
    /// named "Track &lt;username&gt; &lt;start yyyy-MM-dd HHmmss&gt; &lt;track ID&gt;.&lt;ext&gt;". Under a
    /// rule that compresses, the run's tracks go into one zip, "Tracks &lt;run start&gt;.zip" (UTC),
    /// closed by OnEndExport. Counters add up over every storage and rule of the exporter.
    /// </summary>
    public class TrackExporter
    {
        public const string FOLDER = "Tracks";
        public const string FILE_PREFIX = "Track";

        private ExportCounters m_counters = new ExportCounters();
        private Dictionary<IStorage, Run> m_dicRuns = new Dictionary<IStorage, Run>();

        public ExportCounters Counters
        {
            get { return m_counters; }
        }

        /// <summary>
        /// Starts a run into the storage under the rule.
        /// </summary>
        public void Initialize(ArchivingRule rule, IStorage storage)
        {
            m_dicRuns[storage] = new Run(DateTime.UtcNow);
        }

        /// <summary>
        /// Writes the track with the writer into the storage of a run started by Initialize.
        /// </summary>
        public void ExportOne(TrackInfoArchive archive, IArchiveWriter writer, IStorage storage, ArchivingRule rule)
        {
            try
            {
                string strFileName = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}.{4}", FILE_PREFIX, m_SafeFileName(archive.Username),
                    archive.TrackInfo.BoundingBox.MinTime.ToString(ArchivingIO.TIMESTAMP_FORMAT, CultureInfo.InvariantCulture), archive.ArchiveID, writer.FileExtension);

                byte[] arrData;
                using (MemoryStream stream = new MemoryStream())
                {
                    writer.Write(archive, stream);
                    arrData = stream.ToArray();
                }

                if (!rule.IsCompressed)
                {
                    using (StreamWriter file = storage.GetStreamWriter(storage.EnsurePath(FOLDER, strFileName), false))
                    {
                        file.BaseStream.Write(arrData, 0, arrData.Length);
                        file.Flush();
                    }
                }
                else
                {
                    Run run = m_dicRuns[storage];
                    if (run.Zip == null)
                    {
                        string strZipName = FOLDER + " " + run.Started.ToString(ArchivingIO.TIMESTAMP_FORMAT, CultureInfo.InvariantCulture) + ".zip";
                        run.File = storage.GetStreamWriter(storage.EnsurePath(FOLDER, strZipName), false);
                        run.Zip = new ZipOutputStream(run.File.BaseStream, true);
                    }
                    run.Zip.PutNextEntry(strFileName);
                    run.Zip.Write(arrData, 0, arrData.Length);
                }
                m_counters.Export++;
            }
            catch (Exception)
            {
                m_counters.Error++;
                throw;
            }
        }

        /// <summary>
        /// Ends the run into the storage: its zip, if any, is completed and closed.
        /// </summary>
        public void OnEndExport(IStorage storage, Progress progress)
        {
            progress.InitSection(1, "Finishing the track export");
            Run run;
            if (m_dicRuns.TryGetValue(storage, out run))
            {
                m_dicRuns.Remove(storage);
                if (run.Zip != null)
                {
                    run.Zip.Dispose();
                    run.File.Flush();
                    run.File.Dispose();
                }
            }
            progress.Step(1, "Track export finished: " + m_counters);
        }

        /// <summary>
        /// The name with the characters that file names can't hold replaced by '_'.
        /// </summary>
        private static string m_SafeFileName(string strName)
        {
            StringBuilder sb = new StringBuilder(strName ?? "");
            foreach (char c in Path.GetInvalidFileNameChars())
                sb.Replace(c, '_');
            return sb.ToString();
        }

        private class Run
        {
            public Run(DateTime dtStarted)
            {
                Started = dtStarted;
            }

            public DateTime Started;
            public StreamWriter File;
            public ZipOutputStream Zip;
        }
    }
}
