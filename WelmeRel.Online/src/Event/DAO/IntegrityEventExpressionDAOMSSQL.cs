using System.Data.Common;

namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DataAccessObject for IntegrityEventExpression, implementations suitable for
    /// Microsoft SQL.
    /// </summary>
    public class IntegrityEventExpressionDAOMSSQL : IntegrityEventExpressionDAOSQL
    {
    }
}
