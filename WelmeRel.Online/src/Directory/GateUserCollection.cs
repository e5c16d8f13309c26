/*
 * A typed user collection that, on construction, gets its data-access object from GateDAOFactory
 * and reports GateUser as its item type for the base UserCollection.
 */
using System;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Serialization;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;

namespace WelmeRel.Online.Directory
{
    [Serialize("gateUsers")]
    public class GateUserCollection : UserCollection
	{
		#region Member variables
		/// <summary>
		/// Casts the base class's DAO, so it throws an InvalidCastException if a DAO of another
		/// type was set.
		/// </summary>
		private GateUserCollectionDAOSQL m_gateUserCollectionDAO
        {
            get { return (GateUserCollectionDAOSQL)this.DaoBaseObject; }
        }
		#endregion
		
		#region Constructors and public methods
		public GateUserCollection()
		{
            GateDAOFactory daoFactory = GateDAOFactory.GetDAOFactory();
			SetDaoObject(daoFactory.GetGateUserCollectionDAO());
		}

        protected override Type GetItemType()
        {
            return typeof(GateUser);
        }
		#endregion
    }
}
