using Privitix.DAO;
using Privitix.Reflection;

namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Summary description for ReportViewerInstanceReaderDAOMySQL.
    /// </summary>
    public class ReportViewerInstanceReaderDAOMySQL : ReportViewerInstanceReaderDAOSQL
    {
        public ReportViewerInstanceReaderDAOMySQL() : base()
        {
        }
    }    
} // End of namespace
