/*
 * Returns the status rows of one job by delegating to the JobStatusReaderDAO created in the
 * constructor and exposed through the public DAO property.
 */
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Directory;

using Privitix.Geo;

using WelmeRel.Dispatch.DAO;

namespace WelmeRel.Dispatch
{
	public class JobStatusReader : BOReaderBase
	{
		public JobStatusReader()
		{ 
			DaoBaseObject = new JobStatusReaderDAO();
		}

		public JobStatusReaderDAO DAO
		{
			get { return (JobStatusReaderDAO)DaoBaseObject; }
		}

		public IEnumerable<JobStatusBag> GetJobStatus(int iJobID)
		{
			return DAO.GetJobStatus(iJobID);
		}
	}
}
