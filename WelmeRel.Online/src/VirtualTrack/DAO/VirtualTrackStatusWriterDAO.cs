/*
 * Data access for the virtual_track_status table and for clearing derived track data. The
 * properties read and write columns of the loaded row, LoadByID and Load select a row, and Clear,
 * ClearVirtualTrackStatus and the SetDirty overloads run direct SQL statements. A clean_count of 0
 * marks a status row as dirty. In the delete and update methods, a child user ID of 0 or less or a
 * null category leaves out that filter and widens the statement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Online.VirtualTrack.DAO
{
        public class VirtualTrackStatusWriterDAO : DAOItem
        {
                public VirtualTrackStatusWriterDAO() 
                        : base("virtual_track_status")
                {

                }

                /// <summary>
                /// Joined to track_info.track_info_id in the list-based SetDirty.
                /// </summary>
                public int ParentTrackInfoID
                {
                        get { return this.GetInteger("parent_track_info_id"); }
                        set { this.SetInteger("parent_track_info_id", value); }
                }

                public int ParentUserID
                {
                        get { return this.GetInteger("parent_user_id"); }
                        set { this.SetInteger("parent_user_id", value); }
                }

                /// <summary>
                /// The delete and update methods filter on this only when the argument is positive.
                /// </summary>
                public int ChildUserID
                {
                        get { return this.GetInteger("child_user_id"); }
                        set { this.SetInteger("child_user_id", value); }
                }

                public string TrackCategoryID
                {
                        get { return this.GetString("track_category_id"); }
                        set { this.SetString("track_category_id", value); }
                }

                /// <summary>
                /// Set to 0 by both SetDirty overloads.
                /// </summary>
                public int CleanCount
                {
                        get { return this.GetInteger("clean_count"); }
                        set { this.SetInteger("clean_count", value); }
                }

                /// <summary>
                /// Part of the five-field match used by Load.
                /// </summary>
                public int EventExpressionEvaluatorID
                {
                        get { return this.GetInteger("gate_event_expression_evaluator_id"); }
                        set { this.SetInteger("gate_event_expression_evaluator_id", value); }
                }

                /// <summary>
                /// Stored as the enum's integer value.
                /// </summary>
                public VirtualTrackKind Kind
                {
                        get { return (VirtualTrackKind)this.GetInteger("virtual_track_kind"); }
                        set { this.SetInteger("virtual_track_kind", (int)value); }
                }

                /// <summary>
                /// Always reads as empty; assigned values are discarded.
                /// </summary>
                public override string BOType
                {
                        get
                        {
                                return string.Empty;
                        }
                        set
                        {
                                // Ignore as BOType always will be empty
                                return;
                        }
                }

                /// <summary>
                /// Loads by the primary key column virtual_track_status_id.
                /// </summary>
                public override void LoadByID(int iID)
                {
                        this.Fill("SELECT * FROM virtual_track_status WHERE virtual_track_status_id = " + iID);
                }

                /// <summary>
                /// Selects the status row that matches all five fields. The category is escaped and
                /// quoted; the IDs are written as numbers.
                /// </summary>
                public void Load(int iParentTrackInfoID, int iParentUserID, int iChildUserID, string strTrackCategoryID, int iEventExpressionEvaluatorID)
                {
                        string strSql =
                                "SELECT vts.* " +
                                "FROM virtual_track_status vts " +
                                "WHERE parent_track_info_id = " + iParentTrackInfoID + " " +
                                "AND parent_user_id = " + iParentUserID + " " +
                                "AND child_user_id = " + iChildUserID + " " +
                                "AND track_category_id = '" + EscapeString(strTrackCategoryID) + "' " +
                                "AND gate_event_expression_evaluator_id = " + iEventExpressionEvaluatorID;

                        this.Fill(strSql);
                }

                /// <summary>
                /// Deletes track_info_mod rows first, while the join to track_info can still find
                /// them; in the other order, the mod rows of deleted tracks would no longer match.
                /// Clear(7, 0, null) removes every track under parent track 7 for all owners and
                /// categories.
                /// </summary>
                public void Clear( int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID )
                {
                        string strSql =
                                "DELETE tim " +
                                "FROM track_info_mod tim " +
                                "JOIN track_info ti ON ti.track_info_id = tim.track_info_id " +
                                "WHERE ti.parent_track_info_id = " + iParentTrackInfoID + " " +
                                ( iChildUserID > 0 ? "AND ti.owner_id = " + iChildUserID + " " : "" ) +
                                ( strTrackCategoryID != null ? "AND ti.track_category_id = '" + EscapeString( strTrackCategoryID ) + "'" : "" );

                        ExecuteNonQuery( strSql );

                        strSql =
                                "DELETE FROM track_info " +
                                "WHERE parent_track_info_id = " + iParentTrackInfoID + " " +
                                ( iChildUserID > 0 ? "AND owner_id = " + iChildUserID + " " : "" ) +
                                ( strTrackCategoryID != null ? "AND track_category_id = '" + EscapeString( strTrackCategoryID ) + "'" : "" );

                        ExecuteNonQuery( strSql );
                }

                /// <summary>
                /// Kind Undefined removes rows of every kind, so (7, 3, null, Undefined) deletes
                /// all rows for parent 7 and child user 3. Returns the count from ExecuteNonQuery.
                /// </summary>
                public int ClearVirtualTrackStatus(int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID, VirtualTrackKind kind)
                {
                        string strSql =
                                "DELETE vts " +
                                "FROM virtual_track_status vts " +
                                "WHERE vts.parent_track_info_id = " + iParentTrackInfoID + " " +
                                ( iChildUserID > 0 ? "AND vts.child_user_id = " + iChildUserID + " " : "" ) +
                                ( strTrackCategoryID != null ? "AND vts.track_category_id = '" + EscapeString( strTrackCategoryID ) + "' " : " " ) +
                                ( kind != VirtualTrackKind.Undefined
                                        ? "AND vts.virtual_track_kind = " + ( int ) kind 
                                        : "");

                        return ExecuteNonQuery(strSql);
                }

                /// <summary>
                /// Sets clean_count to 0 on the matching rows and returns the count from
                /// ExecuteNonQuery.
                /// </summary>
                public int SetDirty(int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID)
                {
                        string strSql =
                                "UPDATE virtual_track_status SET clean_count = 0 " +
                                "WHERE parent_track_info_id = " + iParentTrackInfoID + " " +
                                (iChildUserID > 0 ? "AND child_user_id = " + iChildUserID + " " : "") +
                                (strTrackCategoryID != null ? "AND track_category_id = '" + EscapeString(strTrackCategoryID) + "'" : "");

                        return ExecuteNonQuery(strSql);
                }

                /// <summary>
                /// Marks dirty the status rows of the listed child users whose parent track lies
                /// entirely inside the range. With 10:00 to 12:00, a track from 10:30 to 11:00 is
                /// reset, but one from 09:00 to 11:00 is not.
                /// </summary>
                public void SetDirty(List<int> lstUsers, DateTime dtFrom, DateTime dtTo)
                {
                        // Mysql does not support updating distinct join     

                        if (DAOFactory.DatabaseType == "MySQL")
                        {
                                // Taken only when DatabaseType equals the literal "MySQL"; any
                                // other value uses the UPDATE ... FROM form below.
                                ExecuteNonQuery(
                                        "UPDATE virtual_track_status vts " +
                                                "JOIN track_info ti ON ti.track_info_id = vts.parent_track_info_id " +
                                                "SET vts.clean_count = 0 " +
                                                "WHERE vts.child_user_id IN " + BuildWhereInSQLString<int>(lstUsers) + " " +
                                                "AND ti.min_time_stamp >= " + BuildDateTimeString(dtFrom) + " " +
                                                "AND ti. max_time_stamp <= " + BuildDateTimeString(dtTo)
                                        );

                        }
                        else
                        {
                                // Uses the UPDATE alias SET ... FROM ... JOIN form, as SQL Server
                                // accepts, with the same filters as the MySQL branch.
                                ExecuteNonQuery(
                                        "UPDATE " +
                                                "vts " +
                                                "SET vts.clean_count = 0 " +
                                                "FROM " +
                                                "virtual_track_status vts " +
                                                "JOIN track_info ti ON ti.track_info_id = vts.parent_track_info_id " +
                                                "WHERE vts.child_user_id IN " + BuildWhereInSQLString<int>(lstUsers) + " " +
                                                "AND ti.min_time_stamp >= " + BuildDateTimeString(dtFrom) + " " +
                                                "AND ti. max_time_stamp <= " + BuildDateTimeString(dtTo)
                                        );
                        }                        
                }
        }
}
