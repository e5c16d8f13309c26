/*
 * Writes jobs and assignment changes through a JobWriterDAO. AddJob first stores the job's start
 * and end locations in a per-application location category. It then passes their ids, or 0 where
 * no location was stored, to the DAO together with the job.
 */
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Dispatch.DAO;
using Privitix.Directory;

namespace WelmeRel.Dispatch
{
	public class JobWriter : BOBase
	{
		public JobWriter()
		{
			SetDaoObject(new JobWriterDAO());
		}

		protected virtual JobWriterDAO DAO
		{
			get { return (JobWriterDAO)this.DaoBaseObject; }
		}

		// Returns job id
		public int AddJob(Job job, int iApplicationID)
		{
			// Save locations in its own LocationCategory, one per application
			LocationCategoryWriter writerLocationCategory = new LocationCategoryWriter();
			// Category name example: application 12 uses _Jobs_App12.
			writerLocationCategory.LoadByName("_Jobs_App" + iApplicationID);

			// Save start location
			LocationWriter writerLocation = new LocationWriter();
			// A location is saved only if it has an address, a point of interest, or a position
			// whose latitude and longitude are both non-zero. A position of (0, 12.5) alone is
			// skipped and yields id 0.
			Location lStart = (job.StartLocation != null &&
				(job.StartLocation.Address != null || job.StartLocation.PointOfInterest != null || (job.StartLocation.Position != null && job.StartLocation.Position.Latitude != 0d && job.StartLocation.Position.Longitude != 0d)) ) ?
					writerLocation.Save(job.StartLocation, writerLocationCategory.ID)
					: null;
			long iStartLocationID = lStart != null ? lStart.ID : 0;

			// Save end location
			writerLocation = new LocationWriter();
			Location lEnd = (job.EndLocation != null &&
				(job.EndLocation.Address != null || job.EndLocation.PointOfInterest != null || (job.EndLocation.Position != null && job.EndLocation.Position.Latitude != 0d && job.EndLocation.Position.Longitude != 0d)) ) ?
					writerLocation.Save(job.EndLocation, writerLocationCategory.ID)
					: null;
			long iEndLocationID = lEnd != null ? lEnd.ID : 0;

			// Save job parameters
			return DAO.AddJob(job, iStartLocationID, iEndLocationID, iApplicationID);
		}

		public void RemoveJob(int iJobID)
		{
			DAO.RemoveJob(iJobID);
		}

		public void SetWorker(int iJobAssignmentID, int iWorkerID)
		{
			DAO.SetWorker(iJobAssignmentID, iWorkerID);
		}

		public void SetState(int iJobAssignmentID, JobAssignmentState state)
		{
			DAO.SetState(iJobAssignmentID, state);
		}
	}
}
