/*
 * Loads the job_status row with the highest id for one device on SQL Server, using TOP 1 over ids
 * sorted downwards.
 */
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Dispatch;

namespace WelmeRel.Dispatch.DAO
{
    /// <summary>
    /// Concrete class representing the JobStatusWriter DAO
    /// </summary>
    public class JobStatusWriterDAOMSSQL : JobStatusWriterDAO
    {
        public override void LoadLatestByDevice(int iDeviceID)
        {
            Fill(
                "SELECT TOP 1 * FROM job_status WHERE device_id = " + iDeviceID +
                " ORDER BY job_status_id DESC"
            );
        }
    }
}
