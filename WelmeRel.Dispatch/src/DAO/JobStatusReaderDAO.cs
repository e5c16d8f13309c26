/*
 * Lists the job_status rows for one job together with the user's name and the device name, ordered
 * by user name, as a lazily read sequence.
 */
using System.Collections.Generic;
using System.Data;

using WelmeRel.Dispatch;
using WelmeRel.Online;
using Privitix.DAO;

namespace WelmeRel.Dispatch.DAO
{
	public class JobStatusReaderDAO : DAOReaderBase
	{
		private string m_strSqlCommand = null;

        public IEnumerable<JobStatusBag> GetJobStatus(int iJobID)
        {
            // The inner joins drop status rows whose user or device row is missing.
            m_strSqlCommand = "SELECT jd.*,u.name,d.device_name FROM job_status jd " +
                              "JOIN users u ON u.user_id = jd.user_id " +
                              "JOIN device d ON d.device_id = jd.device_id " +
                              "WHERE jd.job_id = " + iJobID + " " +
                              "ORDER BY u.name ASC";

            // The query runs only when the caller enumerates, and GetSqlCommand reads
            // m_strSqlCommand at that moment.
            foreach (IDataReader reader in Execute())
            {
				yield return new JobStatusBag(GetInteger(reader, "job_status_id"),
													GetInteger(reader, "job_id"),
													GetInteger(reader, "job_assignment_id"),
													GetInteger(reader, "user_id"),
													GetString(reader, "name"),
													GetInteger(reader, "device_id"),
													GetString(reader, "device_name"),
													GetInteger(reader, "virtual_job_id"),
													GetBool(reader, "confirmed"));
            }
        }

		protected override string GetSqlCommand()
		{
			return this.m_strSqlCommand;
		}
	}
}
