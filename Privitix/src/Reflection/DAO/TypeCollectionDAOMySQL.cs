using Privitix.DAO;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// The create and upade SQL for the Reflection objects
    /// </summary>
    public class TypeCollectionDAOMySQL : TypeCollectionDAOSQL
    {
        #region Public Methods
        #endregion
    }
}
