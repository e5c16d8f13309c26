/*
 * Collection of BuddyGroup items backed by a DAO from GateDAOFactory. The constructor asks the
 * factory for the buddy group collection DAO and installs it through SetDaoObject. GetItemType
 * reports BuddyGroup to the base class as the item type. The private property reads that DAO back
 * as BuddyGroupCollectionDAOSQL, so the factory's DAO is expected to be of that type or a
 * subclass.
 */
using System;
using Privitix.Directory;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.Buddy.DAO;
using Privitix.Nmea.Command;
using Privitix.Nmea;
using Privitix.DAO;
using WelmeRel.Online.Net.Direct;
using Privitix.Directory.DAO;

namespace WelmeRel.Online.Directory.Buddy
{
    /// <summary>
    /// The BuddyGroupCollection manages a collection of BuddyGroups.
    /// </summary>
    public class BuddyGroupCollection : GateGroupCollection
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private BuddyGroupCollectionDAOSQL m_buddyGroupCollectionDAO
        {
            get { return (BuddyGroupCollectionDAOSQL)this.DaoBaseObject; }
        }
        
        public BuddyGroupCollection()
            : base()
        {
            GateDAOFactory factory = GateDAOFactory.GetDAOFactory();
            this.SetDaoObject((DAOBase)factory.GetBuddyGroupCollectionDAO());
        }

        protected override Type GetItemType()
        {
            return typeof(BuddyGroup);
        }
    }
}
