/*
 * GateGroupManager whose groups for a user are buddy groups. Each call to LoadGateGroups builds a
 * new BuddyGroupCollection and fills it through LoadByUser for the given GateUser.
 */
using WelmeRel.Online.Directory;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.Buddy.DAO;

namespace WelmeRel.Online.Directory.Buddy
{
    public class BuddyGroupManager : GateGroupManager 
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public BuddyGroupManager()
            : base()
		{
            m_nlog.Info("BuddyGroupManager created");
		}

        protected override GateGroupCollection LoadGateGroups(GateUser gateUser)
        {
            BuddyGroupCollection buddyGroups = new BuddyGroupCollection();
            buddyGroups.LoadByUser(gateUser);
            return buddyGroups;
        }

    }//end of class BuddyGroupManager.
}//end of namespace
