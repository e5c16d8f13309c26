namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Summary description for ReportViewerInstanceReaderDAOMSSQL.
    /// </summary>
    public class ReportViewerInstanceReaderDAOMSSQL : ReportViewerInstanceReaderDAOSQL
    {
        public ReportViewerInstanceReaderDAOMSSQL() : base()
        {
        }
    }    
} // End of namespace
