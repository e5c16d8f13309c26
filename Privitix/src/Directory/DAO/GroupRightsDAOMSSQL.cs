/*
 * Adds only a parameterless constructor that calls the GroupRightsDAOSQL base constructor.
 */
namespace Privitix.Directory.DAO
{
    public class GroupRightsDAOMSSQL : GroupRightsDAOSQL
    {
        public GroupRightsDAOMSSQL()
            : base()
        {

        }
        
    }
}
