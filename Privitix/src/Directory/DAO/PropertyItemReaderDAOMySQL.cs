/*
 * Adds only a parameterless constructor that calls the PropertyItemReaderDAO base constructor.
 */
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class PropertyItemReaderDAOMySQL : PropertyItemReaderDAO 
    {

        public PropertyItemReaderDAOMySQL()
            : base()
        {
        }
    }
}
