/*
 * MS SQL buddy group DAO. It overrides IsPublic to read and write the public_flag column as a
 * boolean through GetBool and SetBool.
 */
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Directory.Buddy.DAO
{
    public class BuddyGroupDAOMSSQL : BuddyGroupDAOSQL 
    {
        public BuddyGroupDAOMSSQL()
            : base()
        {
        }

        override public bool IsPublic 
        {
            get { return GetBool("public_flag"); }
            set { SetBool("public_flag", value); }
        }//End of Property

    }//End of Class
}//end of namespace
