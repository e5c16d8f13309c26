using Privitix.DAO;
using Privitix.Geo;

using WelmeRel.Dispatch;

namespace WelmeRel.Dispatch.DAO
{
    /// <summary>
    /// Abstract class representing the JobStatusWriter DAO. 
    /// Effectuates CRUD operations on job status database data.
    /// </summary>
    public abstract class JobStatusWriterDAO : DAOItem
    {
        #region Properties

        /// <summary>
        /// Each property is a column of the job_status row, which DAOItem holds.
        /// </summary>
        public int JobID        
        {
            get { return GetInteger("job_id"); }
            set { SetInteger("job_id", value); }
        }
        public int JobAssignmentID
        {
            get { return GetInteger("job_assignment_id"); }
            set { SetInteger("job_assignment_id", value); }
        }
        public int UserID
        {
            get { return GetInteger("user_id"); }
            set { SetInteger("user_id", value); }
        }
        public int DeviceID
        {
            get { return GetInteger("device_id"); }
            set { SetInteger("device_id", value); }
        }
        public int VirtualJobID
        {
            get { return GetInteger("virtual_job_id"); }
            set { SetInteger("virtual_job_id", value); }
        }
        public bool Confirmed
        {
            get { return GetBool("confirmed"); }
            set { SetBool("confirmed", value); }
        }

        public override string BOType
        {
            get { return ""; }
            set { }
        }

        #endregion
       
        /// <summary>
        /// Hook it up with table job_status
        /// </summary>
        public JobStatusWriterDAO()
            : base("job_status")
        {
            
        }

        /// <summary>
        /// Fills the object property values from the database based on the job status id.
        /// </summary>
        /// <param name="iID">the database id of the job status</param>
        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM job_status WHERE job_status_id = " + iID);
        }

        /// <summary>
        /// Selects the row for a job, user and device; the caller checks ID &gt; 0 to see whether a
        /// row was found.
        /// </summary>
        public void LoadByJob(int iJobID, int iUserID, int iDeviceID)
        {
            Fill(
                "SELECT * FROM job_status WHERE job_id = " + iJobID +
                " AND user_id = " + iUserID +
                " AND device_id = " + iDeviceID         
            );
        }

        /// <summary>
        /// Deletes every status row of the device that has not been confirmed; confirmed rows stay.
        /// </summary>
        public void RemoveUnconfirmed(int iDeviceID)
        {
           ExecuteNonQuery(
                "DELETE FROM job_status WHERE device_id = " + iDeviceID +
                " AND confirmed = 0 "
            );
        }
        /// <summary>
        /// Remove one <code>Row</code> given by id.
        /// </summary>
        /// <param name="iID">the id </param>
        public void RemoveRow(int iID)
        {
            ExecuteNonQuery("DELETE FROM job_status WHERE job_status_id = " + iID);
        }

        /// <summary>
        /// Load latest inserted job status
        /// </summary>
        public abstract void LoadLatestByDevice(int iDeviceID);
    }
}
