using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Privitix.DAO;
using WelmeRel.Reporting.v3.Diagnostics;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Rows of reportv3_statistics: the statistics of a provider run, the collected data kept as
    /// XML.
    /// </summary>
    internal class StatisticsDAO : DAOItem
    {
        private const string TABLE = "reportv3_statistics";

        public StatisticsDAO()
            : base(TABLE)
        {
        }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE + " WHERE statistics_id = " + iID, TABLE);
            if (IsBaseEmpty)
                throw new NotFoundException("Statistics ID = " + iID + " does not exist");
        }

        /// <summary>
        /// Writes a row with only name and start time and returns the ID of the row the update
        /// wrote, which Save later needs.
        /// </summary>
        public int Insert(string strName, DateTime dtStarted)
        {
            SetString("name", strName);
            SetUtcDateTime("started", dtStarted);
            Update();
            return ID;
        }

        public void Save(Statistics statistics)
        {
            // Save reloads the row first, so the statistics must have been inserted; an unknown ID
            // throws NotFoundException.
            LoadByID(statistics.ID);
            // Ended stays unwritten while it is DateTime.MinValue, i.e. while the run has not
            // ended.
            if (statistics.Ended > DateTime.MinValue)
                SetUtcDateTime("ended", statistics.Ended);
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                // The whole object is kept as XML; GetByJob reads it back with the same
                // serializer, so its serialized shape must stay readable by later code.
                new XmlSerializer(typeof(Statistics)).Serialize(sw, statistics);
                SetString("data", sw.ToString());
            }
            Update();
        }

        /// <summary>
        /// The statistics linked to a job.
        /// </summary>
        public List<Statistics> GetByJob(int iJobID)
        {
            List<Statistics> lstStatistics = new List<Statistics>();
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(
                "SELECT s.statistics_id, s.data FROM " + TABLE + " s JOIN reportv3_job_statistics js ON js.statistics_id = s.statistics_id WHERE js.job_log_id = ? ORDER BY s.statistics_id", iJobID))
            {
                Statistics statistics = null;
                string strData = row["data"] as string;
                if (!string.IsNullOrEmpty(strData))
                {
                    using (StringReader sr = new StringReader(strData))
                    {
                        statistics = (Statistics)new XmlSerializer(typeof(Statistics)).Deserialize(sr);
                    }
                }
                // A row that was inserted but never saved has no data; it still gives an empty
                // Statistics, so the list has one entry per linked row.
                if (statistics == null)
                    statistics = new Statistics();
                // The ID comes from the column and overrides any ID read from the XML.
                statistics.ID = Convert.ToInt32(row["statistics_id"], CultureInfo.InvariantCulture);
                lstStatistics.Add(statistics);
            }
            return lstStatistics;
        }
    }
}
