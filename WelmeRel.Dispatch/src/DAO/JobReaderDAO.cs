/*
 * Loads jobs, each with one assignment, from the job and job_assignment tables. Jobs can be
 * selected by application, time range, vehicle and state, by a list of job ids, or by closeness to
 * a position. Each public query builds its SQL into m_strSqlCommand, which GetSqlCommand hands to
 * the base reader, and then returns the lazy m_ExecuteJobReader sequence. Every row joins three
 * user rows and two location rows under the prefixes uc, uu, uw, ls and le. The select builders
 * and the m_Get helpers must agree on the aliases those prefixes produce.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;

using WelmeRel.Online.Directory;

namespace WelmeRel.Dispatch.DAO
{
	public class JobReaderDAO : DAOReaderBase
	{
		/// <summary>
		/// All three queries share this field, and it is read only when enumeration starts, so one
		/// instance should run only one query at a time.
		/// </summary>
		private string m_strSqlCommand;

        /// <summary>
        /// Vehicle ids filter on the assignment's user id, and a 0 in the list also admits
        /// unassigned rows. States narrow the result only when they are given.
        /// </summary>
        public IEnumerable<Job> GetJobs(int iApplicationID, DateTime dtFrom, DateTime dtTo, int[] arrVehicleIDs, int[] arrStates)
        {
            // Examples: null vehicle ids give "ja.user_id IS NULL OR ja.user_id IN (0)"; {3,7}
            // give only an IN list of 3 and 7; {0,5} add the IS NULL test to that list; an empty
            // array drops the IS NULL test and keeps IN (0). Null or empty states add no state
            // test. Both time bounds are inclusive on the assignment start time, and the highest
            // job ids come first.
            this.m_strSqlCommand =
                "SELECT j.*,ja.*, " +
                m_BuildUserSelect("uc") + "," + m_BuildUserSelect("uu") + "," + m_BuildUserSelect("uw") + ", " +
                m_BuildLocationSelect("ls") + "," + m_BuildLocationSelect("le") +
                " FROM job j" +
                " JOIN job_assignment ja ON ja.job_id = j.job_id" +
                " LEFT JOIN users uc ON uc.user_id = j.contact_id" +
                " LEFT JOIN users uu ON uu.user_id = j.user_id" +
                " LEFT JOIN users uw ON uw.user_id = ja.user_id" +
                " LEFT JOIN location ls ON ls.location_id = j.start_location_id" +
                " LEFT JOIN location le ON le.location_id = j.end_location_id" +
                " WHERE j.application_id = " + iApplicationID +
                " AND ja.start_time >= " + DAOBase.BuildDateTimeString(dtFrom) +
                " AND ja.start_time <= " + DAOBase.BuildDateTimeString(dtTo) +
                " AND (" + (((arrVehicleIDs != null) && (!Array.Exists(arrVehicleIDs, new Predicate<int>(delegate(int match) { return match == 0; })))) ? "" : "ja.user_id IS NULL OR ") + "ja.user_id IN " + ((arrVehicleIDs != null) && (arrVehicleIDs.Length > 0) ? DAOBase.BuildWhereInSQLString(arrVehicleIDs) : "(0)") + ") " +
                ((arrStates != null) && (arrStates.Length > 0) ? "AND ja.state IN " + DAOBase.BuildWhereInSQLString(arrStates) + " " : "") +
                "ORDER BY j.job_id DESC";
            return m_ExecuteJobReader();
        }

        public IEnumerable<Job> GetJobs(IEnumerable<int> IDs)
        {
            // This query has no application or time filter and sets no order.
            m_strSqlCommand =
                "SELECT j.*,ja.*, " +
                m_BuildUserSelect("uc") + "," + m_BuildUserSelect("uu") + "," + m_BuildUserSelect("uw") + ", " +
                m_BuildLocationSelect("ls") + "," + m_BuildLocationSelect("le") +
                " FROM job j" +
                " JOIN job_assignment ja ON ja.job_id = j.job_id" +
                " LEFT JOIN users uc ON uc.user_id = j.contact_id" +
                " LEFT JOIN users uu ON uu.user_id = j.user_id" +
                " LEFT JOIN users uw ON uw.user_id = ja.user_id" +
                " LEFT JOIN location ls ON ls.location_id = j.start_location_id" +
                " LEFT JOIN location le ON le.location_id = j.end_location_id" +
                " WHERE j.job_id IN " + DAOBase.BuildWhereInSQLString(IDs);
            return m_ExecuteJobReader();
        }

        /// <summary>
        /// iTolerance is in metres. A job matches when its start or its end location lies inside a
        /// box of that half-width around the position.
        /// </summary>
        public IEnumerable<Job> GetJobsByLocation(int iApplicationID, Position position, int iTolerance)
        {
            double dblToleranceKm = iTolerance / 1000d;
            double kmPerLongitude = 111.044736;
            // A degree of longitude shrinks with cos(latitude). At latitude 60, a 500 m tolerance
            // gives 0.5 / (0.5 × 111.044736) ≈ 0.0090054 degrees on each side. Math.Abs keeps the
            // width positive.
            double leftX = position.Longitude - dblToleranceKm  / Math.Abs((Math.Cos((position.Latitude * Math.PI) / 180) * kmPerLongitude));
            double rightX = position.Longitude + dblToleranceKm / Math.Abs((Math.Cos((position.Latitude * Math.PI) / 180) * kmPerLongitude));
            // The same constant is used per degree of latitude, so 500 m gives about 0.0045027
            // degrees. topY is the lower latitude bound and bottomY the upper one, which keeps the
            // BETWEEN order right. A negative tolerance swaps the bounds, and BETWEEN then matches
            // nothing.
            double topY = position.Latitude - dblToleranceKm / kmPerLongitude;
            double bottomY = position.Latitude + dblToleranceKm / kmPerLongitude;

            // A location missing from the left join has null coordinates and fails its BETWEEN, so
            // such a job can only match through its other location.
            m_strSqlCommand =
                "SELECT j.*,ja.*, " +
                m_BuildUserSelect("uc") + "," + m_BuildUserSelect("uu") + "," + m_BuildUserSelect("uw") + ", " +
                m_BuildLocationSelect("ls") + "," + m_BuildLocationSelect("le") +
                " FROM job j" +
                " JOIN job_assignment ja ON ja.job_id = j.job_id" +
                " LEFT JOIN users uc ON uc.user_id = j.contact_id" +
                " LEFT JOIN users uu ON uu.user_id = j.user_id" +
                " LEFT JOIN users uw ON uw.user_id = ja.user_id" +
                " LEFT JOIN location ls ON ls.location_id = j.start_location_id" +
                " LEFT JOIN location le ON le.location_id = j.end_location_id" +
                " WHERE j.application_id = " + iApplicationID +
                " AND ((ls.lon BETWEEN " + m_DoubleToString(leftX) + " AND " + m_DoubleToString(rightX) + " AND ls.lat BETWEEN " + m_DoubleToString(topY) + " AND " + m_DoubleToString(bottomY) +")" +
                " OR (le.lon BETWEEN " + m_DoubleToString(leftX) + " AND " + m_DoubleToString(rightX) + " AND le.lat BETWEEN " + m_DoubleToString(topY) + " AND " + m_DoubleToString(bottomY) + "))" +
                " ORDER BY j.job_id DESC";
            return m_ExecuteJobReader();
        }

		/// <summary>
		/// The base reader calls this to get the query built by the most recent public method.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return this.m_strSqlCommand;
		}

        /// <summary>
        /// Each row is one job and assignment pair, so a job with several matching assignments is
        /// yielded several times, each Job holding only that one assignment.
        /// </summary>
        private IEnumerable<Job> m_ExecuteJobReader()
        {
            foreach (IDataReader reader in Execute())
            {
                // The prefixes here must match those used in the SELECT lists, or the aliased
                // columns are not found.
                Job job = new Job(
                    GetInteger(reader, "job_id"),
                    GetString(reader, "job_name"),
                    GetString(reader, "job_description"),
                    GetString(reader, "template_name"),
                    m_GetLocation(reader, "ls"),
                    m_GetLocation(reader, "le"),
                    m_GetUser(reader, "uc"),
                    m_GetUser(reader, "uu"));

                JobAssignment assignment = new JobAssignment(
                    GetInteger(reader, "job_assignment_id"),
                    GetInteger(reader, "job_id"),
                    m_GetUser(reader, "uw"),
                    GetUTCDateTime(reader, "start_time"),
                    GetUTCDateTime(reader, "end_time"),
                    GetInteger(reader, "reminder_seconds"),
                    GetUTCDateTime(reader, "state_modified_date"),
                    (JobAssignmentState)GetInteger(reader, "state"),
                    GetUTCDateTime(reader, "created"),
                    GetString(reader, "template_name"));

                // The assignment is passed to PropertyManager.FillPropertyContainer before it is
                // attached to the job.
                PropertyManager m = new PropertyManager();
                m.FillPropertyContainer(assignment);

                job.AddAssignment(assignment);

                yield return job;
            }
        }

        /// <summary>
        /// Aliases each user column as prefix_column, for example uc.name AS uc_name, so the three
        /// users joins do not collide in one row. m_GetUser reads these aliases back.
        /// </summary>
        private string m_BuildUserSelect(string strPrefix)
        {
            return
                strPrefix + ".user_id AS " + strPrefix + "_user_id, " +
                strPrefix + ".username AS " + strPrefix + "_username, " +
                strPrefix + ".name AS " + strPrefix + "_name, " +
                strPrefix + ".surname AS " + strPrefix + "_surname, " +
                strPrefix + ".description AS " + strPrefix + "_description, " +
                strPrefix + ".email AS " + strPrefix + "_email";
        }

        private GateUserBag m_GetUser(IDataReader reader, string strPrefix)
        {
            // The fields that are not selected are filled with null and DateTime.MinValue.
            return new GateUserBag(
                GetInteger(reader, strPrefix + "_user_id"),
                GetString(reader, strPrefix + "_username"),
                GetString(reader, strPrefix + "_name"),
                GetString(reader, strPrefix + "_surname"),
                GetString(reader, strPrefix + "_description"),
                null,
                GetString(reader, strPrefix + "_email"),
                DateTime.MinValue,
                null,
                null);
        }

        /// <summary>
        /// Uses the same aliasing for locations, for example ls.lat as ls_lat. m_GetLocation reads
        /// back the same fifteen aliases.
        /// </summary>
        private string m_BuildLocationSelect(string strPrefix)
        {
            return
                strPrefix + ".location_id as " + strPrefix + "_location_id, " +
                strPrefix + ".lon as " + strPrefix + "_lon, " +
                strPrefix + ".lat as " + strPrefix + "_lat, " +
                strPrefix + ".country_name as " + strPrefix + "_country_name, " +
                strPrefix + ".city_name as " + strPrefix + "_city_name, " +
                strPrefix + ".postal_code_number as " + strPrefix + "_postal_code_number, " +
                strPrefix + ".street_name as " + strPrefix + "_street_name, " +
                strPrefix + ".street_number as " + strPrefix + "_street_number, " +
                strPrefix + ".street_box as " + strPrefix + "_street_box, " +
                strPrefix + ".address as " + strPrefix + "_address, " +
                strPrefix + ".administrative_area_name as " + strPrefix + "_administrative_area_name, " +
                strPrefix + ".sub_administrative_area_name as " + strPrefix + "_sub_administrative_area_name, " +
                strPrefix + ".point_of_interest as " + strPrefix + "_point_of_interest, " +
                strPrefix + ".description as " + strPrefix + "_description, " +
                strPrefix + ".location_category_id as " + strPrefix + "_location_category_id";
        }

        private Location m_GetLocation(IDataReader reader, string strPrefix)
        {
            return new Location(
                GetLong(reader, strPrefix + "_location_id"),
                new Position(GetDouble(reader, strPrefix + "_lon"), GetDouble(reader, strPrefix + "_lat")),
                GetString(reader, strPrefix + "_country_name"),
                GetString(reader, strPrefix + "_city_name"),
                GetString(reader, strPrefix + "_postal_code_number"),
                GetString(reader, strPrefix + "_street_name"),
                GetString(reader, strPrefix + "_street_number"),
                GetString(reader, strPrefix + "_street_box"),
                GetString(reader, strPrefix + "_address"),
                GetString(reader, strPrefix + "_administrative_area_name"),
                GetString(reader, strPrefix + "_sub_administrative_area_name"),
                GetString(reader, strPrefix + "_point_of_interest"),
                GetString(reader, strPrefix + "_description"),
                GetInteger(reader, strPrefix + "_location_category_id"));
        }

        private string m_DoubleToString(double value)
        {
            // Formats with the current culture and then swaps a comma for a dot, so 4,35 in a
            // comma-decimal culture becomes 4.35 in the SQL.
            return value.ToString().Replace(',', '.');
        }
    }
}
