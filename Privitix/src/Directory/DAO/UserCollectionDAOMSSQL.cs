/*
 * MSSQL user collection whose only change is to name UserDAOMSSQL as its item type through the
 * GetItemType override.
 */
using System;
using System.Data.SqlClient;

namespace Privitix.Directory.DAO
{
    public class UserCollectionDAOMSSQL : UserCollectionDAOSQL 
    {
        public UserCollectionDAOMSSQL()
        {
        }

        /// <summary>
        /// Returns the type itself rather than an instance, so the base class decides how items get
        /// created.
        /// </summary>
        protected override Type GetItemType()
        {
            return typeof(UserDAOMSSQL);
        }
    }
}
