using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;

namespace Privitix.IO
{
    /// <summary>
    /// Called for each file CopyDirectory copies, with the outcome; returning false stops the copy.
    /// </summary>
    public delegate bool CopyFileCallback(bool bOk, string strMessage, string strSourceFilePath, string strDestinationFilePath);

    /// <summary>
    /// Called for each file RemoveFiles deletes, with the outcome; returning false stops the removal.
    /// </summary>
    public delegate bool RemoveFileCallback(bool bOk, string strMessage, string strFilePath);

    /// <summary>
    /// File system helpers: copy and delete with retries (for files another process still holds
    /// for a moment, e.g. a service that is stopping), whole directories, counting and finding files.
    /// </summary>
    public static class FS
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Copies a file over an existing one, creating the destination folder when needed. A
        /// failed try is repeated after iRetryIntervalMilliseconds, up to iMaxTries tries in all.
        /// False when the last try failed too.
        /// </summary>
        public static bool CopyFileWithRetry(string strSourceFilePath, string strDestinationFilePath, int iRetryIntervalMilliseconds, int iMaxTries)
        {
            for (int iTry = 1; ; iTry++)
            {
                try
                {
                    string strDestinationDirectory = Path.GetDirectoryName(strDestinationFilePath);
                    if (!string.IsNullOrEmpty(strDestinationDirectory) && !System.IO.Directory.Exists(strDestinationDirectory))
                        System.IO.Directory.CreateDirectory(strDestinationDirectory);
                    File.Copy(strSourceFilePath, strDestinationFilePath, true);
                    return true;
                }
                catch (Exception ex)
                {
                    if (iTry >= iMaxTries)
                    {
                        m_nlog.Error("Could not copy {0} to {1} in {2} tries: {3}", strSourceFilePath, strDestinationFilePath, iTry, ex.Message);
                        return false;
                    }
                    m_nlog.Info("Copy of {0} to {1} failed (try {2}), retries in {3} ms: {4}", strSourceFilePath, strDestinationFilePath, iTry, iRetryIntervalMilliseconds, ex.Message);
                    Thread.Sleep(iRetryIntervalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Deletes a file, with tries as CopyFileWithRetry. True when the file is gone.
        /// </summary>
        public static bool DeleteFileWithRetry(string strFilePath, int iRetryIntervalMilliseconds, int iMaxTries)
        {
            for (int iTry = 1; ; iTry++)
            {
                try
                {
                    File.Delete(strFilePath);
                    return true;
                }
                catch (Exception ex)
                {
                    if (iTry >= iMaxTries)
                    {
                        m_nlog.Error("Could not delete {0} in {1} tries: {2}", strFilePath, iTry, ex.Message);
                        return false;
                    }
                    m_nlog.Info("Delete of {0} failed (try {1}), retries in {2} ms: {3}", strFilePath, iTry, iRetryIntervalMilliseconds, ex.Message);
                    Thread.Sleep(iRetryIntervalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Copies the folder with its files and subfolders into strDestinationPath, which is
        /// created when missing. An existing file is only replaced when bOverwrite is set; otherwise
        /// File.Copy throws.
        /// </summary>
        public static void CopyDirectory(string strSourcePath, string strDestinationPath, bool bOverwrite)
        {
            System.IO.Directory.CreateDirectory(strDestinationPath);
            foreach (string strFile in System.IO.Directory.GetFiles(strSourcePath))
                File.Copy(strFile, Path.Combine(strDestinationPath, Path.GetFileName(strFile)), bOverwrite);
            foreach (string strDirectory in System.IO.Directory.GetDirectories(strSourcePath))
                CopyDirectory(strDirectory, Path.Combine(strDestinationPath, Path.GetFileName(strDirectory)), bOverwrite);
        }

        /// <summary>
        /// Copies the folder as above, replacing existing files, and reports every file to the
        /// callback; a failed file is reported with the error message and does not stop the copy
        /// unless the callback returns false. False when the callback stopped it.
        /// </summary>
        public static bool CopyDirectory(string strSourcePath, string strDestinationPath, CopyFileCallback callback)
        {
            System.IO.Directory.CreateDirectory(strDestinationPath);
            foreach (string strFile in System.IO.Directory.GetFiles(strSourcePath))
            {
                string strDestinationFile = Path.Combine(strDestinationPath, Path.GetFileName(strFile));
                bool bOk = true;
                string strMessage = string.Empty;
                try
                {
                    File.Copy(strFile, strDestinationFile, true);
                }
                catch (Exception ex)
                {
                    m_nlog.Error("Could not copy {0} to {1}: {2}", strFile, strDestinationFile, ex.Message);
                    bOk = false;
                    strMessage = ex.Message;
                }
                if (!callback(bOk, strMessage, strFile, strDestinationFile))
                    return false;
            }
            foreach (string strDirectory in System.IO.Directory.GetDirectories(strSourcePath))
            {
                if (!CopyDirectory(strDirectory, Path.Combine(strDestinationPath, Path.GetFileName(strDirectory)), callback))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the folder with everything in it.
        /// </summary>
        public static void RemoveFiles(string strPath)
        {
            RemoveFiles(strPath, true);
        }

        /// <summary>
        /// With bRecursive the folder is removed with everything in it; without it only the files
        /// directly in the folder are deleted. A missing folder is left as it is.
        /// </summary>
        public static void RemoveFiles(string strPath, bool bRecursive)
        {
            if (!System.IO.Directory.Exists(strPath))
                return;
            if (bRecursive)
            {
                System.IO.Directory.Delete(strPath, true);
            }
            else
            {
                foreach (string strFile in System.IO.Directory.GetFiles(strPath))
                    File.Delete(strFile);
            }
        }

        /// <summary>
        /// Removes the folder with everything in it and reports every file to the callback; a file
        /// that cannot be deleted is reported with the error message (and its folder stays). False
        /// when the callback stopped the removal.
        /// </summary>
        public static bool RemoveFiles(string strPath, RemoveFileCallback callback)
        {
            if (!System.IO.Directory.Exists(strPath))
                return true;
            foreach (string strDirectory in System.IO.Directory.GetDirectories(strPath))
            {
                if (!RemoveFiles(strDirectory, callback))
                    return false;
            }
            foreach (string strFile in System.IO.Directory.GetFiles(strPath))
            {
                bool bOk = true;
                string strMessage = string.Empty;
                try
                {
                    File.Delete(strFile);
                }
                catch (Exception ex)
                {
                    m_nlog.Error("Could not delete {0}: {1}", strFile, ex.Message);
                    bOk = false;
                    strMessage = ex.Message;
                }
                if (!callback(bOk, strMessage, strFile))
                    return false;
            }
            try
            {
                System.IO.Directory.Delete(strPath, false);
            }
            catch (Exception ex)
            {
                m_nlog.Error("Could not remove folder {0}: {1}", strPath, ex.Message);
            }
            return true;
        }

        /// <summary>
        /// The number of files in the folder and its subfolders; 0 for a missing folder.
        /// </summary>
        public static int CountFiles(string strPath)
        {
            if (!System.IO.Directory.Exists(strPath))
                return 0;
            return System.IO.Directory.GetFiles(strPath, "*", SearchOption.AllDirectories).Length;
        }

        /// <summary>
        /// The full paths of the files in the folder and its subfolders.
        /// </summary>
        public static List<string> FindFiles(string strPath)
        {
            return new List<string>(System.IO.Directory.GetFiles(strPath, "*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// True when both folders lie inside strRootPath (or are it).
        /// </summary>
        public static bool ValidateSourceAndDestination(string strRootPath, string strSourcePath, string strDestinationPath)
        {
            return m_IsWithin(strRootPath, strSourcePath) && m_IsWithin(strRootPath, strDestinationPath);
        }

        private static bool m_IsWithin(string strRootPath, string strPath)
        {
            string strRoot = Path.GetFullPath(strRootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string strFull = Path.GetFullPath(strPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return strFull.Equals(strRoot, comparison)
                || strFull.StartsWith(strRoot + Path.DirectorySeparatorChar, comparison);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteFile(string strFileName);

        /// <summary>
        /// Removes the mark Windows puts on downloaded files (the Zone.Identifier stream), so that
        /// the file can be loaded like a local one. Other systems keep no such mark.
        /// </summary>
        public static void UnblockFile(string strFilePath)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            if (!DeleteFile(strFilePath + ":Zone.Identifier"))
                m_nlog.Debug("No zone mark removed from {0} (error {1})", strFilePath, Marshal.GetLastWin32Error());
        }
    }
}
