/*
 * MySQL user collection whose only change is to name UserDAOMySQL as its item type through the
 * GetItemType override.
 */
using System;
using System.Data.Common;

namespace Privitix.Directory.DAO
{
    public class UserCollectionDAOMySQL : UserCollectionDAOSQL 
    {
        public UserCollectionDAOMySQL()
        {
        }

        /// <summary>
        /// Returns the type itself rather than an instance, so the base class decides how items get
        /// created.
        /// </summary>
        protected override Type GetItemType()
        {
            return typeof(UserDAOMySQL);
        }
    }
}
