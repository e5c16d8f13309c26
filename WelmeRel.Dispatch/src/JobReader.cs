/*
 * Reads jobs by passing each query straight to the JobReaderDAO installed in the constructor.
 * Queries select by application, time range, vehicles and states, by a set of ids, or by position
 * within a tolerance.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Directory;

using Privitix.Geo;

using WelmeRel.Dispatch.DAO;

namespace WelmeRel.Dispatch
{
	public class JobReader : BOReaderBase
	{
		public JobReader()
		{ 
			DaoBaseObject = new JobReaderDAO();
		}

		protected virtual JobReaderDAO DAO
		{
			// The cast holds because the constructor stores a JobReaderDAO.
			get { return (JobReaderDAO)DaoBaseObject; }
		}

		public IEnumerable<Job> GetJobs(int iApplicationID, DateTime dtFrom, 
											DateTime dtTo, int[] arrVehicleIDs, int[] arrStates)
		{
			return DAO.GetJobs(iApplicationID, dtFrom, dtTo, arrVehicleIDs, arrStates);
		}

		public IEnumerable<Job> GetJobs(IEnumerable<int> IDs)
		{
			return DAO.GetJobs(IDs);
		}

		public IEnumerable<Job> GetJobsByLocation(int iApplicationID, Position position, int iTolerance)
		{
			return DAO.GetJobsByLocation(iApplicationID, position, iTolerance);
		}
	}
}
