using System.Data.Common;

namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DataAccessObject for IntegrityEventExpression, implementations suitable for
    /// MySQL.
    /// </summary>
    public class IntegrityEventExpressionDAOMySQL : IntegrityEventExpressionDAOSQL
    {
    }
}
