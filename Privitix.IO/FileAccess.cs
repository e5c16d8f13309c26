using System;
using System.IO;
using System.Threading;
using NLog;

namespace Privitix.IO
{
    /// <summary>
    /// Base of the classes that read or write one XML file, e.g. a copy list or a serialized
    /// object, and remove it when it has been handled.
    /// </summary>
    public class FileAccess
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tries to delete the file this many times, this many milliseconds apart, while another
        /// process holds it.
        /// </summary>
        protected const int DELETE_MAX_TRIES = 30;
        protected const int DELETE_RETRY_INTERVAL = 2000;

        protected string m_strXmlFilePath;

        public FileAccess(string strXmlFilePath)
        {
            m_strXmlFilePath = strXmlFilePath;
        }

        /// <summary>
        /// Deletes the file. True when it is gone, also when it did not exist; false when it
        /// could still not be deleted after the retries.
        /// </summary>
        public bool DeleteXmlFile()
        {
            if (!File.Exists(m_strXmlFilePath))
                return true;
            return FS.DeleteFileWithRetry(m_strXmlFilePath, DELETE_RETRY_INTERVAL, DELETE_MAX_TRIES);
        }
    }
}
