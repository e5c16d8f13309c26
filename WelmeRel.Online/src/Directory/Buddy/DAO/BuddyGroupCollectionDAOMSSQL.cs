/*
 * MS SQL collection DAO for buddy groups. It keeps the business-object type filter set by
 * BuddyGroupCollectionDAOSQL and creates BuddyGroupDAOMSSQL items.
 */
using System;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.Buddy.DAO
{
    public class BuddyGroupCollectionDAOMSSQL : BuddyGroupCollectionDAOSQL 
    {
        public BuddyGroupCollectionDAOMSSQL()
            : base()
        {
            
        }

        protected override Type GetItemType()
        {
            return typeof(BuddyGroupDAOMSSQL);
        }


    }//End of Class
}//end of namespace
