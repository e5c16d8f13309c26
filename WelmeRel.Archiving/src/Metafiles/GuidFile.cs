using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Metafiles
{
    /// <summary>
    /// The storage's list of archive GUIDs (Metadata/Guids.txt, one a line): the GUID of each
    /// rule that exports into the storage, the first one written first. Importers keep their
    /// last-import state under the first.
    /// </summary>
    public class GuidFile
    {
        public const string FOLDER = "Metadata";
        public const string FILE_NAME = "Guids.txt";

        private List<string> m_listItems = new List<string>();

        public List<string> Items
        {
            get { return m_listItems; }
        }

        /// <summary>
        /// The storage's GUID list; empty when the storage has none yet.
        /// </summary>
        public static GuidFile Load(IStorage storage)
        {
            GuidFile file = new GuidFile();
            try
            {
                storage.ReadStream(FOLDER + "/" + FILE_NAME, delegate(Stream stream)
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string strLine;
                        while ((strLine = reader.ReadLine()) != null)
                        {
                            if (strLine.Trim().Length > 0)
                                file.m_listItems.Add(strLine.Trim());
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                if (!storage.IsNotFoundException(ex))
                    throw;
            }
            return file;
        }

        public void Save(IStorage storage)
        {
            using (StreamWriter writer = storage.GetStreamWriter(storage.EnsurePath(FOLDER, FILE_NAME), false))
            {
                foreach (string strItem in m_listItems)
                    writer.WriteLine(strItem);
            }
        }
    }
}
