namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// MySQL flavour of the query reader; the SQL of QueryReaderDAOSQL runs on both databases.
    /// </summary>
    public class QueryReaderDAOMySQL : QueryReaderDAOSQL
    {
    }
}
