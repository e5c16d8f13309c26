/*
 * Adds only a parameterless constructor that calls the PropertyItemWriterDAO base constructor.
 */
using Privitix.DAO;
using System.Data.SqlClient;

namespace Privitix.Directory.DAO
{
    public class PropertyItemWriterDAOMSSQL : PropertyItemWriterDAO
    {
        public PropertyItemWriterDAOMSSQL()
            : base()
        {
        }
    }
}
