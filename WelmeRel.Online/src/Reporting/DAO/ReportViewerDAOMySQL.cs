namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Summary description for ReportViewerDAOMySQL.
    /// </summary>
    public class ReportViewerDAOMySQL : ReportViewerDAOSQL
    {
        public ReportViewerDAOMySQL() : base()
        {
        }
    }    
} // End of namespace
