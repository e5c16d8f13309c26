/*
 * Maps a single accumulator_info row, loaded either by its own ID or by accumulator and time. The
 * ID, min and max timestamps and dirty flag read and write that row's columns through the base
 * DAOItem accessors, with timestamps handled as UTC.
 */
using Privitix.DAO;
using System;

namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorInfoWriterDAOSQL : DAOItem
    {
        private static readonly string tbl_accumulator_info = "accumulator_info";

        public AccumulatorInfoWriterDAOSQL()
            : base(tbl_accumulator_info, DAOBase.PoolingMode.SingleRow)
        {
        }

        public override void LoadByID(int iID)
        {
            this.Fill("SELECT * FROM accumulator_info WHERE accumulator_info_id=" + iID);
        }

        public void LoadByAccumulatorAndTimestamp(int iAccumulatorID, DateTime timestamp)
        {
            // The row limit depends on the database dialect. MySQL gets a trailing LIMIT 1 and any
            // other type gets TOP 1 after SELECT, so exactly one of the two strings is empty.
            string strPrefix = (DAOFactory.DatabaseType == "MySQL") ? "" : "TOP 1 ";
            string strSufix = (DAOFactory.DatabaseType == "MySQL") ? "LIMIT 1" : "";
            // The prefix fills {0} and the suffix {1} after ORDER BY. Among rows ending at or
            // after timestamp, the one with the earliest min_time_stamp comes first. For example,
            // with rows 08:00 to 09:00 and 09:00 to 12:00 and a timestamp of 10:00, the first row
            // is excluded and the second is loaded.
            this.Fill(String.Format("SELECT {0} * FROM accumulator_info WHERE accumulator_id={2} AND max_time_stamp >= {3} ORDER BY min_time_stamp {1}", strPrefix, strSufix, iAccumulatorID, DAOBase.BuildDateTimeString(timestamp)));
        }

        public int ID
        {
            get
            {
                return GetInteger(tbl_accumulator_info, "accumulator_info_id");
            }
            set
            {
                SetInteger(tbl_accumulator_info, "accumulator_info_id", value);
            }
        }

        public DateTime MinTimestamp
        {
            get
            {
                return GetUtcDateTime(tbl_accumulator_info, "min_time_stamp");
            }
            set
            {
                SetUtcDateTime(tbl_accumulator_info, "min_time_stamp", value);
            }
        }

        public DateTime MaxTimestamp
        {
            get
            {
                return GetUtcDateTime(tbl_accumulator_info, "max_time_stamp");
            }
            set
            {
                SetUtcDateTime(tbl_accumulator_info, "max_time_stamp", value);
            }
        }

        public bool Dirty
        {
            get
            {
                return GetBool(tbl_accumulator_info, "dirty");
            }
            set
            {
                SetBool(tbl_accumulator_info, "dirty", value);
            }
        }
    }
}
