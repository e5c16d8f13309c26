using Privitix.Directory;
using Privitix.Directory.DAO;

namespace WelmeRel.Online.Directory.Buddy.DAO
{
    public abstract class BuddyGroupCollectionDAOSQL : GroupCollectionDAOSQL
    {
        public BuddyGroupCollectionDAOSQL()
            : base()
        {
            /* Support objects from both Online and BT if it exists. If a new BuddyGroup type is created, BT need to modify this file*/
            string[] bo_types = { "WelmeRel.Online.BuddyGroup", "WelmeRel.BuddyTracker.BTBuddyGroup" };
            // Every load is filtered to these two type names. Groups of any other type never
            // appear.
            SetBOTypeFilter(bo_types);
        }

    }//End of Class
}//end of namespace
