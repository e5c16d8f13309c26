/*
 * Carries the outcome of one file copy or delete to event handlers: a status, a message, and
 * source and destination paths, all of which can be changed. It inherits Cancel from
 * CancelEventArgs, and InstallStep reads that flag back after raising FileCopyed to decide whether
 * to stop.
 */
namespace WelmeRel.ServerInstall
{
    public class FileOperationEventArgs : System.ComponentModel.CancelEventArgs
    {
        FileOperationStatus m_status;
        string m_strMessage;
        string m_strSrc;
        string m_strDst;

        /// <summary>
        /// Cancel starts out false, as CancelEventArgs sets it.
        /// </summary>
        public FileOperationEventArgs(FileOperationStatus status, string message, string Src, string Dst)
        {
            m_status = status;
            m_strMessage = message;
            m_strSrc = Src;
            m_strDst = Dst;
        }

        public FileOperationStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public string Message
        {
            get { return m_strMessage; }
            set { m_strMessage = value; }
        }

        public string Src
        {
            get { return m_strSrc; }
            set { m_strSrc = value; }
        }

        public string Dst
        {
            get { return m_strDst; }
            set { m_strDst = value; }
        }
    }
}
