namespace Privitix.IO
{
    /// <summary>
    /// One entry of a copy or delete list: the deploy package file's ID, the file to copy from and
    /// the file to copy to or delete.
    /// </summary>
    public class FileDTO
    {
        private int m_iFileID;
        private string m_strSourceFilePath;
        private string m_strDestinationFilePath;

        public FileDTO(int iFileID, string strSourceFilePath, string strDestinationFilePath)
        {
            m_iFileID = iFileID;
            m_strSourceFilePath = strSourceFilePath;
            m_strDestinationFilePath = strDestinationFilePath;
        }

        public int FileID
        {
            get { return m_iFileID; }
        }

        public string SourceFilePath
        {
            get { return m_strSourceFilePath; }
        }

        public string DestinationFilePath
        {
            get { return m_strDestinationFilePath; }
        }
    }
}
