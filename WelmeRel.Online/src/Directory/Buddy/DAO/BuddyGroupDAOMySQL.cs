/*
 * MySQL buddy group DAO that adds nothing to BuddyGroupDAOSQL and keeps the inherited IsPublic.
 */
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;


namespace WelmeRel.Online.Directory.Buddy.DAO
{
    public class BuddyGroupDAOMySQL : BuddyGroupDAOSQL 
    {
        public BuddyGroupDAOMySQL()
            : base()
        {
        }

    }//End of Class
}//end of namespace
