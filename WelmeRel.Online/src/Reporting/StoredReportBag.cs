/*
 * Holds a stored report's ID, viewer ID, definition ID and name as read-only fields set once by
 * the constructor. The serializer picks up the four properties: ID is written as "id",
 * ReportDefinitionID as "DefID", and the other two carry a bare Serialize attribute. A default
 * instance has zero IDs and a null name.
 */
using Privitix.Serialization;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Short description of a stored report.
    /// </summary>
    [Serialize]
    public struct StoredReportBag
    {
        private int m_iReportID;
        private int m_iReportViewerID;
        private int m_iReportDefinitionID;
        private string m_strName;

        public StoredReportBag(int iReportID, int iReportViewerID, int iReportDefinitionID, string strName)
        {
            m_iReportID = iReportID;
            m_iReportViewerID = iReportViewerID;
            m_iReportDefinitionID = iReportDefinitionID;
            m_strName = strName;
        }

        [Serialize("id")]
        public int ID
        {
            get { return m_iReportID; }
        }

        [Serialize]
        public int ReportViewerID
        {
            get { return m_iReportViewerID; }
        }

        [Serialize("DefID")]
        public int ReportDefinitionID
        {
            get { return m_iReportDefinitionID; }
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
        }
    }
}
