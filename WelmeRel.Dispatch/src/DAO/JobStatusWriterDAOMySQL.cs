/*
 * Loads the job_status row with the highest id for one device on MySQL, using LIMIT 1 after
 * sorting ids downwards.
 */
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Dispatch;

namespace WelmeRel.Dispatch.DAO
{
    /// <summary>
    /// Concrete class representing the JobStatusWriter DAO
    /// </summary>
    public class JobStatusWriterDAOMySQL : JobStatusWriterDAO
    {
        public override void LoadLatestByDevice(int iDeviceID)
        {
            Fill(
                "SELECT * FROM job_status WHERE device_id = " + iDeviceID +
                " ORDER BY job_status_id DESC LIMIT 1"
            );
        }
    }
}
