/*
 * Ties the group-rights collection to GroupRightsDAOMySQL by returning that class from
 * GetItemType; all loading comes from GroupRightsCollectionDAOSQL.
 */
using System;

namespace Privitix.Directory.DAO
{
    public class GroupRightsCollectionDAOMySQL : GroupRightsCollectionDAOSQL
    {
        public GroupRightsCollectionDAOMySQL()
            : base()
        {

        }

        protected override Type GetItemType()
        {
            return typeof(Privitix.Directory.DAO.GroupRightsDAOMySQL);
        }

    }
}
