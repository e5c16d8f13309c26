using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Privitix.IO
{
    /// <summary>
    /// Reads the copy and delete lists and their result files written by FileDTOXmlWriter.
    /// </summary>
    public class FileDTOXmlReader : FileAccess
    {
        public FileDTOXmlReader(string strXmlFilePath)
            : base(strXmlFilePath)
        {
        }

        public List<FileDTO> ReadFileCopyXML()
        {
            return m_ReadFiles(m_Load(FileDTOXmlWriter.ELEMENT_FILE_COPY_LIST));
        }

        public List<FileDTO> ReadFileDeleteXML()
        {
            return m_ReadFiles(m_Load(FileDTOXmlWriter.ELEMENT_FILE_DELETE_LIST));
        }

        /// <summary>
        /// Every entry of lstSuccessReplace is also in lstSuccess. A group missing from the file
        /// gives an empty list, never null.
        /// </summary>
        public void ReadFileCopyResultXML(out List<FileDTO> lstFail, out List<FileDTO> lstSuccess, out List<FileDTO> lstSuccessReplace)
        {
            XmlElement elRoot = m_Load(FileDTOXmlWriter.ELEMENT_FILE_COPY_RESULT);
            // The indexer returns the first child element of that name, or null when there is
            // none.
            lstFail = m_ReadFiles(elRoot[FileDTOXmlWriter.ELEMENT_FAILED]);
            lstSuccess = m_ReadFiles(elRoot[FileDTOXmlWriter.ELEMENT_SUCCEEDED]);
            lstSuccessReplace = m_ReadFiles(elRoot[FileDTOXmlWriter.ELEMENT_DESTINATION_EXISTED]);
        }

        public void ReadFileDeleteResultXML(out List<FileDTO> lstFail, out List<FileDTO> lstSuccess)
        {
            XmlElement elRoot = m_Load(FileDTOXmlWriter.ELEMENT_FILE_DELETE_RESULT);
            lstFail = m_ReadFiles(elRoot[FileDTOXmlWriter.ELEMENT_FAILED]);
            lstSuccess = m_ReadFiles(elRoot[FileDTOXmlWriter.ELEMENT_SUCCEEDED]);
        }

        /// <summary>
        /// The root element; a file whose root has another name is not a list of this kind.
        /// </summary>
        private XmlElement m_Load(string strRootElement)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Throws when the file is missing or is not well-formed XML. No external DTDs or
            // entities are fetched.
            doc.Load(m_strXmlFilePath);
            XmlElement elRoot = doc.DocumentElement;
            if (elRoot == null || elRoot.Name != strRootElement)
                throw new XmlException(string.Format("{0} is not a {1} file.", m_strXmlFilePath, strRootElement));
            return elRoot;
        }

        /// <summary>
        /// The File elements directly under elParent; a missing group gives an empty list.
        /// </summary>
        private static List<FileDTO> m_ReadFiles(XmlElement elParent)
        {
            List<FileDTO> lstFiles = new List<FileDTO>();
            if (elParent == null)
                return lstFiles;
            // Only direct children are read; File elements nested deeper are not.
            foreach (XmlNode node in elParent.ChildNodes)
            {
                XmlElement elFile = node as XmlElement;
                // Whitespace, comments and elements of other names are skipped.
                if (elFile == null || elFile.Name != FileDTOXmlWriter.ELEMENT_FILE)
                    continue;
                // A missing or non-numeric ID throws FormatException and fails the whole read.
                // Missing Source or Destination attributes are not detected here.
                lstFiles.Add(new FileDTO(
                    int.Parse(elFile.GetAttribute(FileDTOXmlWriter.ATTRIBUTE_ID), CultureInfo.InvariantCulture),
                    elFile.GetAttribute(FileDTOXmlWriter.ATTRIBUTE_SOURCE),
                    elFile.GetAttribute(FileDTOXmlWriter.ATTRIBUTE_DESTINATION)));
            }
            return lstFiles;
        }
    }
}
