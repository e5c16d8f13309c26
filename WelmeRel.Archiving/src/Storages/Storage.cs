using System;
using System.Collections.Generic;
using System.IO;

namespace WelmeRel.Archiving.Storages
{
    /// <summary>
    /// Storage in a folder of the file system (a local folder or a mounted share), the folder
    /// named by the archiving target.
    /// </summary>
    public class Storage : IStorage
    {
        private string m_strRootPath;

        public Storage(string strRootPath)
        {
            m_strRootPath = strRootPath;
        }

        /// <summary>
        /// The storage that the target names.
        /// </summary>
        public static Storage Create(ArchivingTarget target)
        {
            return new Storage(target.Path);
        }

        /// <summary>
        /// Lists only files directly in the folder, not in subfolders. Paths come back relative
        /// with '/': folder "exports/rule7" and file a.zip give "exports/rule7/a.zip". A missing
        /// folder throws DirectoryNotFoundException.
        /// </summary>
        public List<string> GetFileList(string strFolder)
        {
            List<string> listFiles = new List<string>();
            foreach (string strFile in System.IO.Directory.GetFiles(m_GetFullPath(strFolder)))
            {
                listFiles.Add(m_Join(strFolder, Path.GetFileName(strFile)));
            }
            return listFiles;
        }

        public string EnsurePath(string strFolder, string strFileName)
        {
            // Creates any missing parent folders, and does nothing if the folder exists.
            System.IO.Directory.CreateDirectory(m_GetFullPath(strFolder));
            return m_Join(strFolder, strFileName);
        }

        public StreamWriter GetStreamWriter(string strPath, bool bAppend)
        {
            return new StreamWriter(m_GetFullPath(strPath), bAppend);
        }

        public void ReadStream(string strPath, Action<Stream> reader)
        {
            // FileShare.Read lets other readers open the file meanwhile. The stream is closed once
            // the reader returns, even if it throws.
            using (FileStream stream = new FileStream(m_GetFullPath(strPath), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                reader(stream);
            }
        }

        public bool IsNotFoundException(Exception ex)
        {
            // Covers a missing folder as well as a missing file.
            return ex is DirectoryNotFoundException || ex is FileNotFoundException;
        }

        private static string m_Join(string strFolder, string strFileName)
        {
            // A null or empty folder means the root, so only the file name is returned.
            return string.IsNullOrEmpty(strFolder) ? strFileName : strFolder + "/" + strFileName;
        }

        private string m_GetFullPath(string strPath)
        {
            // Relative paths use '/' and are converted to the platform separator here.
            return Path.Combine(m_strRootPath, strPath.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
