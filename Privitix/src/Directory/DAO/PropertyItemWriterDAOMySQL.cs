/*
 * Adds only a parameterless constructor that calls the PropertyItemWriterDAO base constructor.
 */
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class PropertyItemWriterDAOMySQL : PropertyItemWriterDAO
    {
        public PropertyItemWriterDAOMySQL()
            : base()
        {
        }
    }
}
