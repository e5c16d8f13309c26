using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Privitix.IO
{
    /// <summary>
    /// Writes the copy and delete lists that the deploy part leaves for the service bootstrap, and
    /// the result files the bootstrap writes back. FileDTOXmlReader reads them. An existing file is
    /// replaced.
    /// </summary>
    public class FileDTOXmlWriter : FileAccess
    {
        /// <summary>
        /// These names are the file format shared with FileDTOXmlReader. Renaming one makes files
        /// written earlier unreadable.
        /// </summary>
        internal const string ELEMENT_FILE_COPY_LIST = "FileCopyList";
        internal const string ELEMENT_FILE_DELETE_LIST = "FileDeleteList";
        internal const string ELEMENT_FILE_COPY_RESULT = "FileCopyResult";
        internal const string ELEMENT_FILE_DELETE_RESULT = "FileDeleteResult";
        internal const string ELEMENT_FAILED = "Failed";
        internal const string ELEMENT_SUCCEEDED = "Succeeded";
        internal const string ELEMENT_DESTINATION_EXISTED = "DestinationExistedBefore";
        internal const string ELEMENT_FILE = "File";
        internal const string ATTRIBUTE_ID = "ID";
        internal const string ATTRIBUTE_SOURCE = "Source";
        internal const string ATTRIBUTE_DESTINATION = "Destination";

        public FileDTOXmlWriter(string strXmlFilePath)
            : base(strXmlFilePath)
        {
        }

        public void WriteFileCopyXML(List<FileDTO> lstFiles)
        {
            // No groups: the File elements sit directly under the root, which is where
            // ReadFileCopyXML looks for them.
            m_Write(ELEMENT_FILE_COPY_LIST, null, new List<FileDTO>[] { lstFiles });
        }

        public void WriteFileDeleteXML(List<FileDTO> lstFiles)
        {
            m_Write(ELEMENT_FILE_DELETE_LIST, null, new List<FileDTO>[] { lstFiles });
        }

        /// <summary>
        /// A copy that replaced an existing file is in lstSuccess and in lstSuccessReplace.
        /// </summary>
        public void WriteFileCopyResultXml(List<FileDTO> lstFail, List<FileDTO> lstSuccess, List<FileDTO> lstSuccessReplace)
        {
            // Group names and lists pair up by index, so both arrays need the same length and
            // order.
            m_Write(ELEMENT_FILE_COPY_RESULT,
                new string[] { ELEMENT_FAILED, ELEMENT_SUCCEEDED, ELEMENT_DESTINATION_EXISTED },
                new List<FileDTO>[] { lstFail, lstSuccess, lstSuccessReplace });
        }

        public void WriteFileDeleteResultXml(List<FileDTO> lstFail, List<FileDTO> lstSuccess)
        {
            m_Write(ELEMENT_FILE_DELETE_RESULT,
                new string[] { ELEMENT_FAILED, ELEMENT_SUCCEEDED },
                new List<FileDTO>[] { lstFail, lstSuccess });
        }

        /// <summary>
        /// Without group names the files go directly under the root element; with them each list
        /// goes into its own group element.
        /// </summary>
        private void m_Write(string strRootElement, string[] arrGroupElements, List<FileDTO>[] arrLists)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement elRoot = doc.CreateElement(strRootElement);
            doc.AppendChild(elRoot);

            // An empty list still writes its group element. None of the lists may be null.
            for (int i = 0; i < arrLists.Length; i++)
            {
                XmlElement elParent = elRoot;
                if (arrGroupElements != null)
                {
                    elParent = doc.CreateElement(arrGroupElements[i]);
                    elRoot.AppendChild(elParent);
                }
                // The document is fully built before the file is opened, so a failure here leaves
                // an existing file untouched.
                foreach (FileDTO dto in arrLists[i])
                {
                    XmlElement elFile = doc.CreateElement(ELEMENT_FILE);
                    // Invariant culture, so the reader's invariant int.Parse reads the ID back on
                    // any locale.
                    elFile.SetAttribute(ATTRIBUTE_ID, dto.FileID.ToString(CultureInfo.InvariantCulture));
                    elFile.SetAttribute(ATTRIBUTE_SOURCE, dto.SourceFilePath);
                    elFile.SetAttribute(ATTRIBUTE_DESTINATION, dto.DestinationFilePath);
                    elParent.AppendChild(elFile);
                }
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // No byte order mark, matching ConfigurationFileWriter.
            settings.Encoding = new UTF8Encoding(false);
            // Replaces an existing file at that path.
            using (XmlWriter writer = XmlWriter.Create(m_strXmlFilePath, settings))
            {
                doc.Save(writer);
            }
        }
    }
}
