using System;
using System.Collections.Generic;
using System.IO;

namespace WelmeRel.Archiving.Storages
{
    /// <summary>
    /// Where archives are written to and read from. Paths are relative to the storage's root,
    /// folder and file name joined by '/' (e.g. "POI/POI 2011-05-04 101500.csv").
    /// </summary>
    public interface IStorage
    {
        /// <summary>
        /// Paths of the files in the folder. Throws when the folder does not exist
        /// (IsNotFoundException tells that case apart).
        /// </summary>
        List<string> GetFileList(string strFolder);

        /// <summary>
        /// Creates the folder when it is missing and returns the path of the file in it.
        /// </summary>
        string EnsurePath(string strFolder, string strFileName);

        StreamWriter GetStreamWriter(string strPath, bool bAppend);

        /// <summary>
        /// Opens the file for reading and hands the stream to the reader; the stream is closed
        /// afterwards.
        /// </summary>
        void ReadStream(string strPath, Action<Stream> reader);

        /// <summary>
        /// True when the exception says that a file or folder does not exist.
        /// </summary>
        bool IsNotFoundException(Exception ex);
    }
}
