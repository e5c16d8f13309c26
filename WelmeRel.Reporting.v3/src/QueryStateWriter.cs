/*
 * Passes checkpoint state work for speed queries (loading, marking dirty or clean, listing dirty
 * ones, clearing checkpoints and saving) straight through to a writer DAO, adding no logic of its
 * own.
 */
using WelmeRel.Reporting.v3.DAO;
using System;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3
{
	public class QueryStateWriter
	{
		/// <summary>
		/// The DAO comes from the reporting DAO factory on first access and is then reused by every
		/// later call on this instance.
		/// </summary>
		protected QueryStateWriterDAO DAO
		{
			get
			{
				if (m_DAO == null)
				{
					m_DAO = ReportingDAOFactory.GetDAOFactory().GetQueryStateWriterDAO();
				}
				return m_DAO;
			}
		}
		private QueryStateWriterDAO m_DAO = null;

		public void LoadByQueries(int iApplicationID, DateTime firstCheckpoint, DateTime lastCheckpoint, int iUserID, IList<SpeedQuery> listQueries)
		{
			this.DAO.LoadByQueries(iApplicationID, firstCheckpoint, lastCheckpoint, iUserID, listQueries);
		}

		public void SetStateClean(DateTime dtCheckpoint, SpeedQuery query)
		{
			this.DAO.SetStateClean(dtCheckpoint, query);
		}

		public List<int> GetDirtyQueries(DateTime dtCheckpoint, IList<SpeedQuery> listQueries)
		{
			return this.DAO.GetDirtyQueries(dtCheckpoint, listQueries);
		}

		public void Update()
		{
			this.DAO.Update();
		}

		public void SetStateDirty(int iApplicationID, DateTime fromCheckpoint, DateTime toCheckpoint, int iUserID, IList<SpeedQuery> listQueries)
		{
			this.DAO.SetStateDirty(iApplicationID, fromCheckpoint, toCheckpoint, iUserID, listQueries);
		}

		public void ClearCheckpoints(SpeedQuery query)
		{
			this.DAO.ClearCheckpoints(query);
		}

		/// <summary>
		/// The Int32 the DAO returns is handed back to the caller unchanged.
		/// </summary>
		public Int32 ClearCheckpoints(Int32 iApplicationID, DateTime dtOlderThan, Int32 iCount)
		{
        	return this.DAO.ClearCheckpoints(iApplicationID, dtOlderThan, iCount);
		}
	}
}
