using Privitix.DAO;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// Factory for creating iPose DAOs.
    /// </summary>
    public class ReflectionDAOMSSQLFactory : ReflectionDAOFactory
    {
        public override TypeCollectionDAOSQL TypeCollectionDAOSQL()
        {
            // Returns a new DAO on every call.
            return new TypeCollectionDAOMSSQL();
        }
    }
}
