/*
 * Adds only a parameterless constructor that calls the GroupRightsDAOSQL base constructor.
 */
namespace Privitix.Directory.DAO
{
    public class GroupRightsDAOMySQL : GroupRightsDAOSQL
    {
        public GroupRightsDAOMySQL()
            : base()
        {

        }
        
    }
}
