/*
 * Reads track_info rows for tracks that have a parent track and turns each row into a
 * VirtualTrackInfoBag. Each public method stores its SQL text in the shared m_strSqlCommand field
 * and then enumerates Execute() from the base class, which gets that text back through the
 * GetSqlCommand override. These methods are iterators, so the field is assigned only when
 * enumeration begins, not when the method is called.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using WelmeRel.Online.VirtualTrack;

namespace WelmeRel.Online.VirtualTrack.DAO
{
    public class VirtualTrackInfoReaderDAO : DAOReaderBase
    {
        private string m_strSqlCommand;

        public IEnumerable<VirtualTrackInfoBag> GetVirtualTrackInfo(int iUserID, DateTime dtStartTime, DateTime dtEndTime)
        {
            // A track is picked when its time range overlaps the requested window: it must end at
            // or after the start and begin at or before the end. For example, a track from 10:00
            // to 10:30 and a window from 10:20 to 11:00 give 10:30 >= 10:20 and 10:00 <= 11:00, so
            // the track is returned. Rows are sorted by start second, then milliseconds, then id
            // to break ties.
            m_strSqlCommand = "SELECT ti.track_info_id, ti.parent_owner_id, ti.owner_id, ti.min_time_stamp, ti.min_milliseconds, ti.max_time_stamp, ti.max_milliseconds " +
                             "FROM track_info ti " +
                             "WHERE ti.parent_track_info_id > 0 " +
                             "AND ti.owner_id = " + iUserID + " " +
                             "AND ti.max_time_stamp >= " + DAOBase.BuildDateTimeString(dtStartTime) + " " +
                             "AND ti.min_time_stamp <= " + DAOBase.BuildDateTimeString(dtEndTime) + " " +
                             "ORDER BY ti.min_time_stamp ASC, ti.min_milliseconds ASC, ti.track_info_id ASC";

            // Each item from Execute is read as one row and mapped to a bag, with each time stamp
            // column paired with its milliseconds column.
            foreach (IDataReader reader in Execute())
            {
                yield return new VirtualTrackInfoBag(GetInteger(reader, "track_info_id"),
                                                     GetInteger(reader, "parent_owner_id"),
                                                     GetInteger(reader, "owner_id"),
                                                     GetUTCDateTimeWithMilliSeconds(reader, "min_time_stamp", "min_milliseconds"),
                                                     GetUTCDateTimeWithMilliSeconds(reader, "max_time_stamp", "max_milliseconds"));
            }
        }

        public IEnumerable<VirtualTrackInfoBag> GetVirtualTrackInfoByParent(int iTrackInfoID)
        {
            // This query has no ORDER BY, so the rows come back in whatever order the database
            // returns them.
            m_strSqlCommand = "SELECT ti.track_info_id, ti.parent_owner_id, ti.owner_id, ti.min_time_stamp, ti.min_milliseconds, ti.max_time_stamp, ti.max_milliseconds " +
                             "FROM track_info ti " +
                             "WHERE ti.parent_track_info_id = " + iTrackInfoID;

            foreach (IDataReader reader in Execute())
            {
                yield return new VirtualTrackInfoBag(GetInteger(reader, "track_info_id"),
                                                     GetInteger(reader, "parent_owner_id"),
                                                     GetInteger(reader, "owner_id"),
                                                     GetUTCDateTimeWithMilliSeconds(reader, "min_time_stamp", "min_milliseconds"),
                                                     GetUTCDateTimeWithMilliSeconds(reader, "max_time_stamp", "max_milliseconds"));
            }
        }

        /// <summary>
        /// Returns whichever query a Get method stored last.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }

        public VirtualTrackInfoReaderDAO(): base(){
            
        }
    }
}
