/*
 * Ties the group-rights collection to GroupRightsDAOMSSQL by returning that class from
 * GetItemType; all loading comes from GroupRightsCollectionDAOSQL.
 */
using System;

namespace Privitix.Directory.DAO
{
    public class GroupRightsCollectionDAOMSSQL : GroupRightsCollectionDAOSQL
    {
        public GroupRightsCollectionDAOMSSQL()
            : base()
        {

        }

        protected override Type GetItemType()
        {
            return typeof(Privitix.Directory.DAO.GroupRightsDAOMSSQL);
        }

    }
}
