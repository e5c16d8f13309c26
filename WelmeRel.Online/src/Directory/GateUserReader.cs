using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Geo;
using NLog;
#if !NO_ICONBAG
#endif
using WelmeRel.Online.DAO;
using Privitix.DAO;
using WelmeRel.Online.Directory.DAO;

#if !NO_ICONBAG
namespace WelmeRel.Online.Directory
{
	public class GateUserReader : BOReaderBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		#region constructor

        public GateUserReader()
		{
			DaoBaseObject = GateDAOFactory.GetDAOFactory().GetGateUserReaderDAO();
		}

		protected GateUserReaderDAOSQL DAO
		{
			get{return ((GateUserReaderDAOSQL)(DaoBaseObject));}
		}

		#endregion
		#region properties

		#endregion
		#region methods

		public virtual IEnumerable<GateUserBag> GetAllUsers()
		{
			return GetAllUsers(true);
		}
		public virtual IEnumerable<GateUserBag> GetAllUsers(bool bIncludeInactive)
		{
			return DAO.GetAllUsers(bIncludeInactive);
		}

		public virtual IEnumerable<GateUserBag> GetRemovedUsers()
		{
			return DAO.GetRemovedUsers();
		}

		public virtual IEnumerable<GateUserBag> GetUsersByView(View view)
		{			
			return view.Filter(DAO.GetUsersInView(view));
		}

		public virtual IEnumerable<int> GetUserIDInView(View view)
		{
			return DAO.GetUserIDInView(view);			
		}

		public virtual IEnumerable<GateUserBag> QueryUsers(string strQuery,int iTagID,int iStart,int iCount)
		{			
			return DAO.QueryUsers(strQuery,iTagID,iStart,iCount);
		}

		public virtual IEnumerable<GateUserBag> QueryUsersWithMatches(int iApplicationID,string strQuery)
		{
			return DAO.QueryUsersWithMatches(iApplicationID,strQuery);
		}	
		/// <summary>
		/// get all gateusers from this id's
		/// </summary>
		public virtual IEnumerable<GateUserBag> GetUsersByIDs(IEnumerable<int> userIDs,int iIndex,int iCount)
		{
			return GetUsersByIDs(userIDs,iIndex,iCount,false); 
		}
		public virtual IEnumerable<GateUserBag> GetUsersByIDs(IEnumerable<int> userIDs, int iIndex, int iCount, bool bActiveOnly)
		{
			return DAO.GetUsersByIDs(userIDs, iIndex, iCount, bActiveOnly);
		}
		public virtual IEnumerable<GateUserBag> GetFullUsersByIDs(IEnumerable<int> userIDs, int iIndex, int iCount)
		{
			return DAO.GetFullUsersByIDs(userIDs, iIndex, iCount);
		}

		public IEnumerable<GateUserBag> GetUsersByApplicationRoleTag(int iAppID, IEnumerable<int> arrRoleIDs, IEnumerable<int> arrTagIDs)
		{
			return DAO.GetUsersByApplicationRoleTag(iAppID, arrRoleIDs, arrTagIDs);
		}

		public IEnumerable<GateUserBag> GetUnitsForAllApplicationsExcept(int[] arrAppIDs)
		{
			return DAO.GetUnitsForAllApplicationsExcept(arrAppIDs);			
		}

		public IEnumerable<GateUserBag> GetUsersByRoleForAllApplicationsExcept(string strRoleName, int[] arrAppIDs)
		{
			return DAO.GetUsersByRoleForAllApplicationsExcept(strRoleName, arrAppIDs);
		}

		public virtual IEnumerable<GateUserBag> GetUsersByIconID(int iconID, int iIndex,int iCount)
        {
			return DAO.GetUsersByIconID(iconID,iIndex,iCount);
        }

		public virtual IEnumerable<GateUserBag> GetUsersInTags(IEnumerable<int> tagIDs, int iIndex, int iCount)
		{
			return GetUsersInTags(tagIDs, iIndex, iCount, true);
		}

		public virtual IEnumerable<GateUserBag> GetUsersInTags(IEnumerable<int> tagIDs,int iIndex, int iCount, bool bIncludeInactive)
		{
			return DAO.GetUsersInTags(tagIDs, iIndex, iCount, bIncludeInactive);
		}

		public virtual IEnumerable<GateUserBag> GetUsersInUserTypes(IEnumerable<int> userTypesIDs, int iIndex, int iCount)
		{
			return DAO.GetUsersInUserTypes(userTypesIDs, iIndex, iCount);
		}

		public virtual GateUserBag GetUserByDefaultDriverID(int iDefaultDriverID)
		{
			return DAO.GetUserByDefaultDriverID(iDefaultDriverID);
		}
		/// <summary>
		/// Returns a gateuserbag with the username
		/// </summary>
		public virtual GateUserBag GetUserByUsername(string strUsername)
		{
			return DAO.GetUserByUsername(strUsername);
		}
		/// <summary>
		/// Get all owners of the current application in a specific group
		/// </summary>
		/// <param name="iApplicationID">The ID of the current application</param>
		/// <param name="strGroupName">The name of the group</param>
		public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroup(int iApplicationID,
																	string strGroupName, bool bFilterNoneFullMember)
		{
			return GetUsersByApplicationAndGroup(iApplicationID, strGroupName, 0, Int32.MaxValue, 0, DateTime.MinValue, bFilterNoneFullMember);
		}

		public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroupBOType(int iApplication, string strBOType)
		{
			return DAO.GetUsersByApplicationAndGroupBOType(iApplication, strBOType);
		}

		public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroup(int iApplicationID,
            string strGroupName, int iViewID, bool bFilterNoneFullMember)
		{
            return GetUsersByApplicationAndGroup(iApplicationID, strGroupName, 0, Int32.MaxValue, iViewID, DateTime.MinValue, bFilterNoneFullMember);
		}

		public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroup(int iApplicationID, string strGroupName, int iStart, int iEnd, DateTime dtUpdatedSince, bool bFilterNoneFullMember)
		{
			return GetUsersByApplicationAndGroup(iApplicationID, strGroupName, iStart, iEnd, 0, dtUpdatedSince, bFilterNoneFullMember);
		}

		public virtual IEnumerable<GateUserBag> GetUpdatesForUsersInGroup(int iApplicationID, int iStart, int iEnd, int iViewID, DateTime dtUpdatedSince)
        {
			IEnumerable<GateUserBag> users = null;
            View? filter = null;
			if (iViewID > 0)
            {
                var viewFilter = ViewStore.GetSingleton().GetFilter(iApplicationID, iViewID);
                if(viewFilter != null) filter = viewFilter.View;
            }
            if(filter.HasValue){
                users = filter.Value.Filter(DAO.GetUpdatesForUsersInGroup(iApplicationID, iStart, iEnd, filter.Value, dtUpdatedSince));
            }else{
                users = DAO.GetUpdatesForUsersInGroup(iApplicationID, iStart, iEnd, null, dtUpdatedSince);
            }
			return users;
		}

		public virtual IEnumerable<GateUserBag> GetUsersByApplicationAndGroup(int iApplicationID, 
																	string strGroupName, 
																	int iStart, 
																	int iEnd, int iViewID, 
																	DateTime dtUpdatedSince, 
																	bool bFilterNoneFullMember)
		{
			IEnumerable <GateUserBag> users = null;
            View? filter = null;
			if (iViewID > 0)
			{
				ViewFilter viewFilter = ViewStore.GetSingleton().GetFilter(iApplicationID, iViewID);
				if(viewFilter != null)
					filter = viewFilter.View;
			}
			if (filter.HasValue)
			{
				users = filter.Value.Filter(DAO.GetUsersByApplicationAndGroup(iApplicationID, strGroupName, iStart, iEnd, filter.Value, dtUpdatedSince,bFilterNoneFullMember));
			}
			else
			{
				users = DAO.GetUsersByApplicationAndGroup(iApplicationID, strGroupName, iStart, iEnd, null, dtUpdatedSince,bFilterNoneFullMember);
			} 
			return users;
		}

        /// <summary>
        /// Get all GateUserStruct in a given application
        /// </summary>
        /// <param name="iApplicationID">The ID of the application</param>
        public IEnumerable<GateUserBag> GetGateUserByApplication(int iApplicationID)
        {
            return DAO.GetUsersByApplication(iApplicationID);
		}

        /// <summary>
        /// Get all GateUserStruct and Devices in a given application
        /// </summary>
        /// <param name="iApplicationID">The ID of the application</param>
        public IEnumerable<GateUserBag> GetGateUserAndDevicesByApplication(int iApplicationID)
        {
            return DAO.GetUsersAndDevicesByApplication(iApplicationID);
        }

        /// <summary>
        /// Get all GateUserStruct in a given application
        /// </summary>
        /// <param name="iApplicationID">The ID of the application</param>
        /// <param name="bFilterInactive">Whether to include inactives or not</param>
        public IEnumerable<GateUserBag> GetGateUserByApplication(int iApplicationID, bool bFilterInactive)
        {
            return DAO.GetUsersByApplication(iApplicationID, bFilterInactive);
        }

		public IEnumerable<GateUserBag> GetUsersInRadiusByTagID(Position pos, double dblRadius, int iTagID, DateTime dtSince)
		{
			return DAO.GetUsersInRadiusByTagID(pos, dblRadius, iTagID, dtSince);
		}

		public virtual IEnumerable<WelmeRel.Online.Directory.Representation.UserEntities> GetEntitiesByUsers(int[] userIDs)
		{
			LocationReader reader = new LocationReader();
			DeviceReader deviceReader = new DeviceReader();
			
			List<WelmeRel.Online.Directory.Representation.UserEntities> users = new List<WelmeRel.Online.Directory.Representation.UserEntities>();
			foreach (int  id in userIDs)
			{				
				List<Location> locs = new List<Location>();
				string email = string.Empty;
				Privitix.Message.MSISDN msisdn = Privitix.Message.MSISDN.Empty;
				foreach (System.Collections.Generic.KeyValuePair<int, Location> kvp in reader.GetLocationsByUsers(new int[] { id }))
				{
					locs.Add(kvp.Value);
				}
				foreach (var dev in deviceReader.GetByOwnerID(id))
				{
					if (dev.ProtocolID == "Plain")
					{
						if (!String.IsNullOrEmpty(dev.Email))
						{
							email = dev.Email;
						}
						if (!dev.MSISDN.IsEmpty())
						{
							msisdn = dev.MSISDN;
						}
					}
					if ( !String.IsNullOrEmpty(email) && !msisdn.IsEmpty() )
						break;
				}
				users.Add(new WelmeRel.Online.Directory.Representation.UserEntities(id, locs, email, msisdn.ToString()));
			}
			return users;
		}

        #endregion
    }
}
#endif
