namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Summary description for ReportViewerDAOMSSQL.
    /// </summary>
    public class ReportViewerDAOMSSQL : ReportViewerDAOSQL
    {
        public ReportViewerDAOMSSQL() : base()
        {
        }
    }    
} // End of namespace 
