using System;
using System.Data;
using System.Data.Common;
using Privitix.Directory.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Base class for SQL specific implementations of <see cref="Privitix.Directory.DAO.GateUserDAO"/>.
    /// </summary>
    public class GateUserDAOSQL : UserDAOSQL
    {
        /// <summary>
        /// This name is also used for the relation that Remove adds by hand, so both must stay in
        /// step.
        /// </summary>
        protected const string m_strGateUserTable = "gate_user";

        protected GateUserDAOSQL()
            : this(PoolingMode.SingleRow)
        {
        }

        /// <summary>
        /// gate_user is added after the base user table, so it depends on that table and follows it
        /// in the table order.
        /// </summary>
        public GateUserDAOSQL(PoolingMode mode) : base(mode)
        {
            // NOTE!! the order of the added tables are important.
            AddTable(m_strGateUserTable);
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public virtual double Longitude
        {
            get { return GetDouble(m_strGateUserTable, "longitude"); }
            set { SetDouble(m_strGateUserTable, "longitude", value); }
        }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public virtual double Latitude
        {
            get { return GetDouble(m_strGateUserTable, "latitude"); }
            set { SetDouble(m_strGateUserTable, "latitude", value); }
        }

        /// <summary>
        /// Gets or sets the ground speed.
        /// </summary>
        /// <value>The ground speed.</value>
        public virtual double GroundSpeed
        {
            get { return GetDouble(m_strGateUserTable, "ground_speed"); }
            set { SetDouble(m_strGateUserTable, "ground_speed", value); }
        }

        /// <summary>
        /// Gets or sets the calculated speed.
        /// </summary>
        /// <value>The calculated speed.</value>
        public virtual double CalculatedSpeed
        {
            get { return GetDouble(m_strGateUserTable, "calculated_speed"); }
            set { SetDouble(m_strGateUserTable, "calculated_speed", value); }
        }

        /// <summary>
        /// Gets or sets the altitude.
        /// </summary>
        /// <value>The altitude.</value>
        public virtual double Altitude
        {
            get { return GetDouble(m_strGateUserTable, "altitude"); }
            set { SetDouble(m_strGateUserTable, "altitude", value); }
        }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>The heading.</value>
        public virtual double Heading
        {
            get { return GetDouble(m_strGateUserTable, "heading"); }
            set { SetDouble(m_strGateUserTable, "heading", value); }
        }

        /// <summary>
        /// Gets or sets the last updated date.
        /// </summary>
        /// <value>The last updated date.</value>
        public virtual DateTime UtcTimeStamp
        {
            // Holds the time the device reported. ServerUtcTimeStamp holds the time the server
            // saved it.
            get { return GetUtcDateTime(m_strGateUserTable, "time_stamp"); }
            set { SetUtcDateTime(m_strGateUserTable, "time_stamp", value); }
        }


        /// <summary>
        /// Gets or sets the last updated date.
        /// </summary>
        /// <value>The last updated date.</value>
        public virtual DateTime ServerUtcTimeStamp
        {
            // Update sets this value, so callers do not need to.
            get { return GetUtcDateTime(m_strGateUserTable, "server_time_stamp"); }
            set { SetUtcDateTime(m_strGateUserTable, "server_time_stamp", value); }
        }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>The delay.</value>
        public virtual int Delay
        {
            get { return GetInteger(m_strGateUserTable, "delay"); }
            set { SetInteger(m_strGateUserTable, "delay", value); }
        }

        /// <summary>
        /// When was the device last active. This is only set when the server receives data from the device. Any other activity has no impact on this value.
        /// </summary>
        /// <value>UTC Timestamp for last device activity.</value>
        public virtual DateTime DeviceActivity
        {
            // Only data received from the device should move this value.
            get { return GetUtcDateTime(m_strGateUserTable, "device_activity"); }
            set { SetUtcDateTime(m_strGateUserTable, "device_activity", value); }
        }

        /// <summary>
        /// Gets or sets the name of the last transport that was used for communication with the server.
        /// </summary>
        /// <value>The last transport.</value>
        public virtual string LastTransport
        {
            get { return GetString(m_strGateUserTable, "last_transport"); }
            set { SetString(m_strGateUserTable, "last_transport", value); }
        }

        /// <summary>
        /// Called when row is inserted.
        /// </summary>
        /// <param name="e">The <see cref="System.Data.Common.RowUpdatedEventArgs"/> instance containing the event data.</param>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);
            DataRow Row = e.Row;
            // The user's ID is only known once the base row has been inserted. It is then copied
            // into gate_user so that row points at the new user.
            if (Row.Table.TableName == BaseTableName)
            {
                SetInteger(m_strGateUserTable, "user_id", ID);
            }
        }

        /// <summary>
        /// Called when loaded.
        /// </summary>
        /// <param name="strLoadedTableName">Name of the loaded table.</param>
        protected override void OnLoaded(string strLoadedTableName)
        {
            if (strLoadedTableName == BaseTableName)
            {
                // Gate data is loaded only after the base user row, because ID comes from that
                // row.
                string strSQL = "SELECT * FROM " + m_strGateUserTable + " WHERE user_id = " + ID;
                Fill(strSQL, m_strGateUserTable);
                // A user with no gate_user row still gets one, keyed by ID. Later setters then
                // write to a row that belongs to this user.
                if (IsDerivedTableEmpty(m_strGateUserTable))
                {
                    SetInteger(m_strGateUserTable, "user_id", ID);
                }
            }
            base.OnLoaded(strLoadedTableName);
        }

        /// <summary>
        /// Called before <see cref="Remove"/> executes.
        /// Unique implementation for this class. Check internaly if the dataadapter needs <see cref="DisablePooling"/> before
        /// Remove starts its work.
        /// </summary>
        public override void Remove()
        {
            // If this object is from a collection, we need to disable pooling to be able to delete.
            // But, if we are disabling pooling, we need to add the Releation manualy to be able to delete cascade.
            if (ActivePoolingMode != PoolingMode.None || !DataSet.Relations.Contains("GateUserRelation"))
            {
                // A pooled object loaded through a collection cannot delete, so pooling is turned
                // off first.
                DisablePooling();
                // Without pooling the users to gate_user relation is missing. Adding it lets the
                // delete cascade to the gate_user row.
                DataSet.Relations.Add("GateUserRelation", DataSet.Tables["users"].Columns["user_id"], DataSet.Tables["gate_user"].Columns["user_id"]);
            }
			base.Remove();
        }

        public override void Update()
        {
            // The server time is stamped only when something changed and the row is not being
            // deleted. An unchanged object keeps its old stamp.
            if (IsModified && !IsBaseDataRowDeleted)
                ServerUtcTimeStamp = DateTime.UtcNow;

            base.Update ();
        }
    }
}
