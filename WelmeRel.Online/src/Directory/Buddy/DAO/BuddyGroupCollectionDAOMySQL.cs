/*
 * MySQL collection DAO for buddy groups. It keeps the business-object type filter set by
 * BuddyGroupCollectionDAOSQL and creates BuddyGroupDAOMySQL items.
 */
using System;
using Privitix.Directory;
using Privitix.Directory.DAO;
using WelmeRel.Online.Directory.Buddy;

namespace WelmeRel.Online.Directory.Buddy.DAO
{
    public class BuddyGroupCollectionDAOMySQL : BuddyGroupCollectionDAOSQL 
    {
        public BuddyGroupCollectionDAOMySQL()
            : base()
        {
        }

        protected override Type GetItemType()
        {
            return typeof(BuddyGroupDAOMySQL);
        }


    }//End of Class
}//end of namespace
