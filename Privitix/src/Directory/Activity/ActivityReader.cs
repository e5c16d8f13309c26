using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Directory.Activity.DAO;

namespace Privitix.Directory.Activity
{
	/// <summary>
	/// Use to list registered user activities.
	/// </summary>
	public class ActivityReader : BOReaderBase
	{

		public ActivityReader()
		{
			DaoBaseObject = DirDAOFactory.GetDAOFactory().GetActivityReaderDAO();
		}

		protected ActivityReaderDAOSQL DAO
		{
			get { return (ActivityReaderDAOSQL)DaoBaseObject; }
		}

		/// <summary>
		/// Gets the activities matching the given time span, users, applications and interfaces.
		/// </summary>
		/// <returns>Activity structures.</returns>
		public IEnumerable<ActivityBag> GetByParams(DateTime dtFrom, DateTime dtTo, IEnumerable<Int32> arrUserIDs, IEnumerable<Int32> arrApplicationIDs, IEnumerable<InterfaceType> arrInterfaces)
		{
			// Flushes first so the query sees cached activity that has not yet been written.
			ActivityCache.FlushCache(this);
			return DAO.GetByParams(dtFrom, dtTo, arrUserIDs, arrApplicationIDs, arrInterfaces);
		}

		/// <summary>
		/// Returns the timestamp of when the oldest registration was done for the given application.
		/// </summary>
		public DateTime GetInitialDate(int iApplicationId)
		{
			ActivityCache.FlushCache(this);
			return DAO.GetInitialDate(iApplicationId);
		}

	}
}
