/*
 * Records one file of a deploy package: its ID, source path, destination root and root-relative
 * path, whether it was copied, whether the destination already existed, and a destination
 * reference count. Values come only from the full constructor, which rejects null paths. The
 * parameterless constructor leaves the paths null, the flags false and both integers 0. Every
 * property is a getter only, so nothing outside this class can change a value after construction.
 */
using System;
using Privitix.Serialization;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// The deploy package file. Used by DeployPackageBag.
    /// </summary>
    [SerializeAttribute]
    public class DeployPackageFileBag
    {
        /// <summary>
        /// Default constructor. Used for serialization.
        /// </summary>
        public DeployPackageFileBag()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeployPackageFileBag(int iID,
            String strSourceFilePath, String strDestinationRootDirectoryPath, String strDestinationRootRelativeFilePath,
            bool bCopied, bool bDestinationExistedInitially, int iDestinationRefCount)
        {
            // Only the three path arguments are checked. An empty string passes, and each null
            // path raises ArgumentException.
            if (strSourceFilePath == null)
                throw new ArgumentException("strSourceFilePath can not be null");

            if (strDestinationRootDirectoryPath == null)
                throw new ArgumentException("strDestinationRootDirectoryPath can not be null");

            if (strDestinationRootRelativeFilePath == null)
                throw new ArgumentException("strDestinationRootRelativeFilePath can not be null");

            // The ID and reference count are stored exactly as given, with no range check, so zero
            // or negative values are accepted.
            m_iID = iID;

            m_strSourceFilePath = strSourceFilePath;
            m_strDestinationRootDirectoryPath = strDestinationRootDirectoryPath;
            m_strDestinationRootRelativeFilePath = strDestinationRootRelativeFilePath;
            m_bCopied = bCopied;
            m_bDestinationExistedInitially = bDestinationExistedInitially;
            m_iDestinationRefCount = iDestinationRefCount;
        }

        private int m_iID;
        private String m_strSourceFilePath;
        private String m_strDestinationRootDirectoryPath;
        private String m_strDestinationRootRelativeFilePath;
        /// <summary>
        /// These initializers only matter for the parameterless constructor; the full constructor
        /// overwrites both flags.
        /// </summary>
        private bool m_bCopied = false;
        private bool m_bDestinationExistedInitially = false;
        private int m_iDestinationRefCount;

        [SerializeAttribute]
        public int ID
        {
            get { return m_iID; }
        }

        [SerializeAttribute]
        public String SourceFilePath
        {
            get { return m_strSourceFilePath; }
        }

        [SerializeAttribute]
        public String DestinationRootDirectoryPath
        {
            get { return m_strDestinationRootDirectoryPath; }
        }

        [SerializeAttribute]
        public String DestinationRootRelativeFilePath
        {
            get { return m_strDestinationRootRelativeFilePath; }
        }

        [SerializeAttribute]
        public bool Copied
        {
            get { return m_bCopied; }
        }

        [SerializeAttribute]
        public bool DestinationExistedInitially
        {
            get { return m_bDestinationExistedInitially; }
        }

        [SerializeAttribute]
        public int DestinationRefCount
        {
            get { return m_iDestinationRefCount; }
        }
    }
}
