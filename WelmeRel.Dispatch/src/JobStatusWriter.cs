/*
 * Edits one job status row through a JobStatusWriterDAO from the dispatch DAO factory, and each
 * property reads and writes that DAO directly. AddRow reuses the row for a job, user and device if
 * one exists. Otherwise it creates a row whose virtual job number cycles per device.
 */
using Privitix.DAO;
using WelmeRel.Dispatch.DAO;

namespace WelmeRel.Dispatch
{
	public class JobStatusWriter : BOItem
	{
		public JobStatusWriter()
		{
			SetDaoObject(DispatchDAOFactory.GetDAOFactory().GetJobStatusWriterDAO());
		}

		public JobStatusWriterDAO DAO
		{
			get { return (JobStatusWriterDAO)this.DaoBaseObject; }
		}

		public int JobID
		{
			get { return DAO.JobID; }
			set { DAO.JobID = value; }
		}

		public int JobAssignmentID
		{
			get{ return DAO.JobAssignmentID; }
			set{ DAO.JobAssignmentID = value; }
		}

		public int UserID
		{
			get { return DAO.UserID; }
			set { DAO.UserID = value; }
		}

		public int DeviceID
		{
			get { return DAO.DeviceID; }
			set { DAO.DeviceID = value; }
		}

		public int VirtualJobID
		{
			get { return DAO.VirtualJobID; }
			set { DAO.VirtualJobID = value; }
		}

		public bool Confirmed
		{
			get { return DAO.Confirmed; }
			set { DAO.Confirmed = value; }
		}

		public void LoadByJob(int iJobID, int iUserID, int iDeviceID)
		{
			DAO.LoadByJob(iJobID, iUserID, iDeviceID);
		}

		public void LoadLatestByDevice(int iDeviceID)
		{
			DAO.LoadLatestByDevice(iDeviceID);
		}

		public void RemoveUnconfirmed(int iDeviceID)
		{
			DAO.RemoveUnconfirmed(iDeviceID);
		}

		public static JobStatusWriter AddRow(int iJobID, int iJobAssignmentID, int iUserID, int iDeviceID, int iMaxJobID)
		{
			JobStatusWriter writer = new JobStatusWriter();
			// When a matching row exists, ID is non-zero and the row is returned without being
			// changed or saved.
			writer.LoadByJob(iJobID, iUserID, iDeviceID); // Load if exist
			if (writer.ID == 0)
			{
				int iVirtualJobID = 0;
				if (iMaxJobID > 0)
				{
					// Pagination used
					// Get latest job status row
					writer.LoadLatestByDevice(iDeviceID);
					int iLatestVirtualJobID = writer.ID > 0 ? writer.VirtualJobID : 0;
					// Example with iMaxJobID 3: a latest value of 3 gives 1, a latest value of 2
					// gives 3, and no earlier row (0) gives 1.
					iVirtualJobID = (iLatestVirtualJobID % iMaxJobID) + 1; // =1,2 ..., iMaxJobID, 1, 2, ... etc
					
					// New row
					writer = new JobStatusWriter();
				}

				// When paging, the writer holding the device's latest row was replaced above, so
				// these values go into a fresh object instead of over that row. Without paging,
				// iVirtualJobID stays 0.
				writer.JobID = iJobID;
				writer.JobAssignmentID = iJobAssignmentID;
				writer.UserID = iUserID;
				writer.DeviceID = iDeviceID;
				writer.VirtualJobID = iVirtualJobID;
				writer.Confirmed = false;

				writer.Update();
			}

			return writer;
		}

		public static void RemoveRow(int iID)
		{
			JobStatusWriterDAO dao = DispatchDAOFactory.GetDAOFactory().GetJobStatusWriterDAO();
			dao.RemoveRow(iID);
		}
	}
}
