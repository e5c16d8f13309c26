using System;
using System.Web;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    /// <summary>
    ///  Event args to a SaveReportDefinitionHandler delegate
    /// </summary>
    public class SaveReportDefinitionEventArgs:EventArgs
    {
        /// <summary>
        /// Only stores the values as given. Nothing here checks them for null or range.
        /// </summary>
        public SaveReportDefinitionEventArgs(string strName, string strDescription, int iQueryId, int iReportDefinitionID,string strState)
        {
            m_strName = strName;
            m_strDescription = strDescription;
            m_iQueryID = iQueryId;
            m_ReportDefinitionID = iReportDefinitionID;
            m_strState=strState;
        }

        /// <summary>
        /// Gets the name of the report item
        /// </summary>
        public String Name { get { return m_strName; } }

        /// <summary>
        /// Gets the description of the report item
        /// </summary>
        public String Description { get { return m_strDescription; } }

        /// <summary>
        /// Gets the identity of the associated query object
        /// </summary>
        public int QueryId { get { return m_iQueryID; } }

        /// <summary>
        /// Carries the report definition id that was passed to the constructor.
        /// </summary>
        public int TempReportDefinitionID { get { return m_ReportDefinitionID; } }
        /// <summary>
        /// Free-form state string passed through unchanged to the handler.
        /// </summary>
        public string State { get { return m_strState; } }

        private int m_ReportDefinitionID;
        private string m_strDescription;
        private string m_strName;
        private int m_iQueryID;
        private string m_strState;
    }
}
