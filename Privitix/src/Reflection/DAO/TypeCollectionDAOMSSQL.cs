using Privitix.DAO;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// The create and upade SQL for the Reflection objects
    /// </summary>
    public class TypeCollectionDAOMSSQL : TypeCollectionDAOSQL
    {
        #region Public Methods
        #endregion
    }
}
