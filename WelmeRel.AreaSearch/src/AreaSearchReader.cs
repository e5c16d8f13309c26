/*
 * Gives read access to area search queries, their status and their matches, passing each call to
 * the DAO that the factory supplies in the constructor. GetSearchResults combines two DAO calls:
 * it reads the query's status into its out parameters, then returns the matches for the query and
 * result id, so a caller can poll one query repeatedly.
 */
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.AreaSearch.DAO;

namespace WelmeRel.AreaSearch
{
	public class AreaSearchReader : BOReaderBase
	{
		public AreaSearchReader()
		{
			// The DAO property casts this field back to AreaSearchDAO, so the factory's object
			// must be of that type or every call fails.
			DaoBaseObject = AreaSearchDAOFactory.GetDAOFactory().GetAreaSearchDAO();
		}
		#region DAO
		public AreaSearchDAO DAO
		{
			get { return ((AreaSearchDAO)DaoBaseObject); }
		}

		#region GetQueryStatus
		public AreaSearchDAO.QueryStatus GetQueryStatus(int iQueryId)
		{
			return DAO.GetQueryStatus(iQueryId);
		}
		#endregion GetQueryStatus

		#region GetSearchResults
		public IEnumerable<AreaSearchDAO.Match> GetSearchResults(int iQueryId, int iLatestResultId,
			out int iProgressPercent, out bool bDone, out bool bAborted, out string strErrMsg)
		{
			// Check status of the query in order to check if it's done or not.
			AreaSearchDAO.QueryStatus stat = GetQueryStatus(iQueryId);
			iProgressPercent = stat.ProgressPercent;
			bDone = stat.Done;

			// Aborted?
			bAborted = stat.ErrMsg == AreaSearchDAO.AbortedErrMsg;
			strErrMsg = bAborted ? null : stat.ErrMsg;

			// iLatestResultId is passed to the DAO unchanged.
			return DAO.GetSearchResults(iQueryId, iLatestResultId);
		}
		#endregion GetSearchResults

		#region GetQuery
		public AreaSearchQuery GetQuery(int iQueryId)
		{
			return DAO.GetQuery(iQueryId);
		}
		#endregion GetQuery

		#region GetUserViewQueries
		public IEnumerable<AreaSearchQuery> GetUserViewQueries(int iAppId, int iViewId, int iUserId)
		{
			return DAO.GetUserViewQueries(iAppId, iViewId, iUserId);
		}
		#endregion GetUserViewQueries

		#region GetUserQueries
		public IEnumerable<AreaSearchQuery> GetUserQueries(int iAppId, int iUserId)
		{
			return DAO.GetUserQueries(iAppId, iUserId);
		}
		#endregion GetUserQueries

        #region GetDeviceAndCmd
        public bool GetDeviceAndCmd(int iQueryId, out int iDeviceID, out int iQueueItemID)
        {
            return DAO.GetDeviceAndCmd(iQueryId, out iDeviceID, out iQueueItemID);
        }
        #endregion GetDeviceAndCmd
		#endregion DAO
	}
}
