using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Diagnostics
{
    /// <summary>
    /// View of checkpoints organized by the date they were started on.
    /// This class is used for JSON serialization
    /// </summary>
    [Serialize]
    public class CheckpointInfoView
    {
        /// <summary>
        /// All checkpoints will be organized into dictionaries depending on what date the checkpoints have been started on
        /// </summary>
        private Dictionary<string, List<CheckpointInfo>> m_periods =
            new Dictionary<string, List<CheckpointInfo>>();

        /// <summary>
        /// Map from cause number to cause name
        /// </summary>
        private Dictionary<int, string> m_causeMap = new Dictionary<int, string>(3);

        /// <summary>
        /// Contructor that creates a view for the data
        /// </summary>
        /// <param name="userInfo">Contains a collections of checkpoints from the diagnostic stream</param>
        public CheckpointInfoView(IEnumerable<CheckpointInfo> userInfo)
        {
            // Enumerates userInfo once. A null sequence throws, and an empty one leaves Periods
            // empty.
            foreach (CheckpointInfo i in userInfo)
            {
                // Grouping key is the short date string, which follows the current culture, so the
                // key format changes with the server's locale. Two checkpoints on the same day
                // share one list, whatever their time of day.
                string dt = i.Date.ToShortDateString();

                // A list is created only the first time a date appears, so later checkpoints from
                // that day are appended in input order.
                if (!m_periods.ContainsKey(dt))
                    m_periods[dt] = new List<CheckpointInfo>();

                m_periods[dt].Add(i);
            }

            // These keys are fixed numbers, while DirtyCasueView.id casts the enum value itself.
            // The two line up only while Dirty, Unprocessed and Modified keep the values 0, 1 and
            // 2.
            m_causeMap[0] = ProcessCause.Dirty.ToString();
            m_causeMap[1] = ProcessCause.Unprocessed.ToString();
            m_causeMap[2] = ProcessCause.Modified.ToString();
        }

        /// <summary>
        /// Cause dictionary so data is organized in a map
        /// </summary>
        [Serialize]
        public Dictionary<int, string> Causes
        {
            get { return m_causeMap; }
        }

        /// <summary>
        /// Periods dictionary so data is organized in a map
        /// </summary>
        [Serialize]
        public Dictionary<string, List<CheckpointInfo>> Periods
        {
            get { return m_periods; }
        }
    }

    /// <summary>
    /// View of the cause of a checkpoint.
    /// This class is used for JSON serialization
    /// </summary>
    [Serialize]
    public class DirtyCasueView
    {
        private CheckpointInfo m_pi;

        public DirtyCasueView(CheckpointInfo pi)
        {
            m_pi = pi;
        }

        /// <summary>
        /// Json field[id] defining the id of the cause.
        /// </summary>
        [Serialize("id")]
        public int id
        {
            // Serialized as a number and read through the Causes map in CheckpointInfoView.
            get { return (int)m_pi.Cause; }
        }

        /// <summary>
        /// Json field[dd] defining the dirty dates
        /// </summary>
        [Serialize("dd")]
        public DirtyDates di
        {
            get
            {
                // Dates are emitted only for Dirty checkpoints. For any other cause "dd" is null.
                if (m_pi.Cause == ProcessCause.Dirty)
                {
                    DirtyDates dates = new DirtyDates();
                    dates.Data = m_pi.LatestData;
                    dates.Processed = m_pi.LatestProcessed;
                    return dates;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// DirtDate class used for JSON serialization
        /// </summary>
        [Serialize]
        public class DirtyDates
        {
            /// <summary>
            /// Data refers to the date latest data has contributed to the checkpoint
            /// </summary>
            [Serialize]
            public DateTime Data { get; set; }

            /// <summary>
            /// Processed refers to the date latest data was processed in the checkpoint
            /// </summary>
            [Serialize]
            public DateTime Processed { get; set; }
        }
    }

    /// <summary>
    /// CheckpointInfo used for JSON serialization
    /// </summary>
    [Serialize]
    public class CheckpointInfo
    {
        /// <summary>
        /// Empty contsructor
        /// </summary>
        public CheckpointInfo() { }

        /// <summary>
        /// Constructor used to populate the object vars
        /// </summary>
        /// <param name="iUserID">ID of the user</param>
        /// <param name="strName">Name of the checkpoint</param>
        /// <param name="strStateKey">State key of the checkpoint</param>
        /// <param name="cause">ProcessCause</param>
        /// <param name="date">Processing start date</param>
        /// <param name="dtLatestData">Latest data that contributed to the checkpoint</param>
        /// <param name="dtLatestProcessed">Date of latest data used for processing</param>
        public CheckpointInfo(int iUserID, string strName, string strStateKey, ProcessCause cause, DateTime date, DateTime dtLatestData, DateTime dtLatestProcessed)
        {
            UserID = iUserID;
            Name = strName;
            StateKey = strStateKey;
            Cause = cause;
            Date = date;
            LatestData = dtLatestData;
            LatestProcessed = dtLatestProcessed;
        }

        /// <summary>
        /// Only the XML form carries this date. The JSON output of this class leaves it out, and in
        /// a view the date appears only as the Periods grouping key.
        /// </summary>
        [XmlAttribute("d")]
        public DateTime Date { get; set; }

        /// <summary>
        /// ID of the user.
        /// </summary>
        [Serialize("uid")]
        [XmlAttribute("uid")]
        public int UserID { get; set; }

        /// <summary>
        /// Name of the checkpoint.
        /// </summary>
        [Serialize("name")]
        [XmlAttribute("n")]
        public string Name { get; set; }

        /// <summary>
        /// Cause of why checkpoint got dirty.
        /// </summary>
        [Serialize("cause")]
        [XmlIgnore]
        public DirtyCasueView JsonDirtyCauseView
        {
            // A new view wraps this instance on every read, so it always reflects the current
            // Cause and dates.
            get { return new DirtyCasueView(this); }
        }

        /// <summary>
        /// State key of the checkpoint.
        /// </summary>
        [Serialize("k")]
        [XmlAttribute("k")]
        public string StateKey { get; set; }

        /// <summary>
        /// Cause of checkpoint becoming dirty.
        /// </summary>
        [XmlAttribute("c")]
        public ProcessCause Cause { get; set; }

        /// <summary>
        /// Date latest data contributed to checkpoint.
        /// </summary>
        [XmlAttribute("ld")]
        public DateTime LatestData { get; set; }

        /// <summary>
        /// Date latest data was processed in the checkpoint.
        /// </summary>
        [XmlAttribute("lp")]
        public DateTime LatestProcessed { get; set; }

        /// <summary>
        /// Error message.
        /// </summary>
        [Serialize("err")]
        [XmlAttribute("err")]
        public string Error { get; set; }
    }
}
