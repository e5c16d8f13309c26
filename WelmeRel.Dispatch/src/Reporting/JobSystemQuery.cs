/*
 * Installs a system report query named Jobs that lists each job with its assignment's worker,
 * times and state for one application, chosen through the ApplicationID parameter. Install builds
 * the query with id -1 and saves it through QueryWriter under a fixed Guid; Upgrade and Load do
 * nothing.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Dispatch.Reporting
{
	[LoadableAttribute(Installable = true)]
	public class JobSystemQuery : ILoadable
	{
		#region ILoadable Members

		public List<Type> Dependencies
		{
			get 
			{
				// SystemQuery is declared as the only dependency of this type.
				return new List<Type>(new[] {
					typeof(SystemQuery),
				});
			}
		}

		public void Install(LoadableType loadableType)
		{
			SystemQuery job_systemQuery = new SystemQuery(-1, "Jobs", 
				new WelmeRel.Reporting.v3.Query.QueryTexts(
"SELECT   j.job_id AS JobID,   j.job_description AS Description,   j.start_location_id AS StartLocationID,   j.end_location_id AS EndLocationID,   j.application_id AS ApplicationID,   ja.user_id AS WorkerID,   ja.start_time AS StartTime,   ja.end_time AS EndTime,   ja.state AS State FROM job j JOIN job_assignment ja ON ja.job_id = j.job_id WHERE j.application_id = [ApplicationID]"),
				new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(int), "Applications", "Name", "ApplicationID") }, false);
            new QueryWriter(job_systemQuery, new Guid("{BBD6B7DB-8C42-4ba4-ABBC-9EF0FB2225D2}")).Update();
		}

		public void Upgrade(LoadableType loadableType)
		{
		}

		public void Load(LoadableType loadableType)
		{
		}

		#endregion
	}
}
