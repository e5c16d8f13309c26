/*
 * Reads and writes one driver_id_status row, which pairs a parent user with a child user and a UTC
 * login start time. The parent user ID acts as the row's key: ID returns it for saved rows and
 * LoadByID loads by it. LoadByChildUserID offers the reverse lookup.
 */
using System;
using System.Data.SqlClient;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.DriverID.DAO
{
    public class DriverIDStatusWriterDAO : DAOItem
    {
        public DriverIDStatusWriterDAO()
            : base("driver_id_status", true)
        {
        }

        public int ParentUserID
        {
            get { return GetInteger("parent_user_id"); }
            set { this.SetInteger("parent_user_id", value); }
        }

        public int ChildUserID
        {
            get { return this.GetInteger("child_user_id"); }
            set { this.SetInteger("child_user_id", value); }
        }

        public DateTime LoginTimeStamp
        {
            get { return this.GetUtcDateTime("time_stamp_start"); }
            set { this.SetUtcDateTime("time_stamp_start", value); }
        }

        /// <summary>
        /// BOType is always empty, and assignments to it are ignored.
        /// </summary>
        public override string BOType { get { return string.Empty; } set { } }


        public override void LoadByID(int iID)
        {
            LoadByParentUserID(iID);
        }


        public void LoadByParentUserID(int iParentUserID)
        {
            this.Fill("SELECT * FROM driver_id_status WHERE parent_user_id = " + iParentUserID);
        }

        public void LoadByChildUserID(int iChildUserID)
        {
            this.Fill("SELECT * FROM driver_id_status WHERE child_user_id = " + iChildUserID);
        }

        /// <summary>
        /// A row not yet saved reports ID 0. After saving, ID equals ParentUserID; for example, it
        /// is 42 after saving a row with parent user 42.
        /// </summary>
        public override int ID
        {
            get
            {
                if (this.IsBaseNew)
                    return 0;
                else
                    return this.ParentUserID;
            }
        }


        /// <summary>
        /// The empty override runs nothing on insert and does not call the base handler.
        /// </summary>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
        }
    }
}
