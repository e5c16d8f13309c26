using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

using WelmeRel.Online.Net;

using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Threading;

using NLog;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// A class that brings a list of users, read/write rights(data rights) for these users and
	/// methods to broadcast messages given rights to these users.
	/// </summary>
	abstract public class GateGroup : Group, IDisposable
    {
        #region Group Rights

        /// <summary>
        /// Creates group rights that concerns gateway data/messages.
        /// Written in the code for performance reasons.
        /// </summary>
        public static void CreateGroupRights()
        {
            GroupRights groupRights = null;
            string strGroupRight = null;
            int idx = 0;

            // One instance is reused for every lookup; it is replaced only when a right has to be
            // created.
            groupRights = new GroupRights();
            // Test for if it exists.
            while (true)
            {
                // The index walks the six rights in a fixed order; the default case ends the loop.
                // GroupRightNoDataRights is not in this list and is never created here.
                switch (idx)
                {
                    case 0:
                        strGroupRight = GroupRightOwner;
                        break;
                    case 1:
                        strGroupRight = GroupRightMember;
                        break;
                    case 2:
                        strGroupRight = GroupRightPending;
                        break;
                    case 3:
                        strGroupRight = GroupRightReader;
                        break;
                    case 4:
                        strGroupRight = GroupRightWriter;
                        break;
                    case 5:
                        strGroupRight = GroupRightReaderWriter;
                        break;
                    default:
                        strGroupRight = null;
                        break;
                }
                if (strGroupRight == null)
                    break; // While(true)

                // Incremented before the lookup so that an exception other than not-found cannot
                // repeat the same index forever.
                idx++;
                try
                {
                    // Only missing rights are created, so running this again on a populated store
                    // changes nothing.
                    groupRights.LoadByNamespaceAndName(GateGroupNamespace, strGroupRight);
                }
                catch (GroupRightsNotFoundException)
                {
                    // A fresh object is used so the failed load leaves no state behind on the new
                    // record.
                    groupRights = new GroupRights();
                    groupRights.Name = strGroupRight;
                    groupRights.Namespace = GateGroupNamespace;
                    groupRights.Update();
                }
            }
        }

        /// <summary>
        /// The name for the group right owner.
        /// </summary>
        public static readonly string GroupRightOwner = "Owner";
        /// <summary>
        /// The name for the group right member.
        /// </summary>
        public static readonly string GroupRightMember = "Member";
        /// <summary>
        /// The name for the group right pending.
        /// </summary>
        public static readonly string GroupRightPending = "Pending";
        /// <summary>
        /// The name for the group right reader.
        /// </summary>
        public static readonly string GroupRightReader = "Reader";
        /// <summary>
        /// The name for the group right writer.
        /// </summary>
        public static readonly string GroupRightWriter = "Writer";
        /// <summary>
        /// The name for the group right reader and writer.
        /// </summary>
        public static readonly string GroupRightReaderWriter = "ReaderWriter";
        /// <summary>
        /// The name for the group right no data rights.
        /// </summary>
        public static readonly string GroupRightNoDataRights = "NoDataRights";

        /// <summary>
        /// The group namespace.
        /// </summary>
        public static readonly string GateGroupNamespace = "WelmeRel.Online";

        #endregion // GroupRights

		#region Constructors

		/// <summary>
		/// Class constructor.
		/// </summary>
		public GateGroup()
		{
			m_init();
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="groupDAO">A DAO class.</param>
		public GateGroup(GroupDAOSQL groupDAO): base(groupDAO)
		{
			m_init();
		}

		/// <summary>
		/// Called from constructor, performes initialization.
		/// </summary>
		private void m_init()
		{
		}
		#endregion // Constructors

		#region Abstract Methods

        /// <summary>
        /// Called when a connection is added to the group.
        /// </summary>
        /// <param name="nmeaConn">The connection.</param>
        /// <param name="rights">The rights the connection has on this group.</param>
        /// <returns>True if the connection should be kept in the group.</returns>
        protected abstract bool DoAddNmeaConnection(NmeaConnection nmeaConn, GroupRights rights);

        /// <summary>
        /// Called when a FRRDT is received from a connection.
        /// </summary>
        /// <param name="nmeaConn">The connection.</param>
        /// <param name="frrdt">The received FRRDT.</param>
        /// <param name="rights">The rights the connection has on this group.</param>
        /// <returns>True if the connection should be kept in the group.</returns>
        protected abstract bool DoFRRDT(NmeaConnection nmeaConn, FRRDT frrdt, GroupRights rights);

        /// <summary>
        /// Called when a FRWDT is received from a connection.
        /// </summary>
        /// <param name="nmeaConn">The connection.</param>
        /// <param name="frwdt">The received FRWDT.</param>
        /// <param name="rights">The rights the connection has on this group.</param>
        /// <returns>True if the connection should be kept in the group.</returns>
        protected abstract bool DoFRWDT(NmeaConnection nmeaConn, FRWDT frwdt, GroupRights rights);

		#endregion // Abstract Methods

		#region NmeaConnection Methods
        /// <summary>
        /// Add a <see cref="NmeaConnection"/> to the group.
        /// </summary>
        /// <param name="nmeaConn">The NmeaConnection to add.</param>
        /// <remarks>
        /// The method checks what rights on the group the user has and adds this information.
        /// No action may be required, for example to ignore the connection.
        /// This is sort of a "virtual" constructor where AddNmeaConnection creates the class.
        /// </remarks>
        public virtual void AddNmeaConnection(NmeaConnection nmeaConn)
        {
            CheckDisposed();

            // If this connection is allow to be in this group
            bool blnAdd = true;
            if (blnAdd)
            {
                // Get the group rights
                GroupRights accessRights = null;
                try
                {
                    // Any failure to read rights is treated the same as having no rights: the
                    // connection is removed from the group.
                    accessRights = GetGroupRightsForUser(nmeaConn.GateUser);
                }
                catch (Exception err)
                {
                    m_nlog.ErrorException(string.Format("Unexpected. No GroupRights (Data access rights) for GateUser {0} on GateGroup {1}", nmeaConn.GateUser, this), err);
                    accessRights = null;
                }
                if (accessRights != null)
                {
                    // The rights are recorded before DoAddNmeaConnection so that a derived class
                    // can already call ConnectionRights from inside it.
                    using (TimedReaderWriterLock.WriterLock(m_rwLockGroupRights, 
                        "GateGroup.AddNmeaConnection"))
                    {
                        // Dictionary.Add throws if the same connection is added twice to this
                        // group.
                        m_dicGroupRights.Add(nmeaConn, accessRights);
                    }
                    // Handlers are attached only when the derived class keeps the connection;
                    // otherwise the rights entry is taken back out.
                    if (DoAddNmeaConnection(nmeaConn, accessRights))
                    {
                        nmeaConn.Disconnected += new NmeaConnection.DisconnectedHandler(nmeaConnection_Disconnected);
                        nmeaConn.NmeaDataToWelmeRelEvent += new NmeaConnection.NmeaDataToWelmeRelHandler(nmeaConnection_NmeaData);
                        m_connAll.Add(nmeaConn);
                    }
                    else
                    {
                         using (TimedReaderWriterLock.WriterLock(m_rwLockGroupRights, 
                             "GateGroup.AddNmeaConnection(2)"))
                        {
                            m_dicGroupRights.Remove(nmeaConn);
                        }
                    }
                }
                else
                {   // Remove the connection because it can not get accessRights. 
                    // Unsubscribing from handlers that were never attached has no effect, so this
                    // is harmless for a connection that was never added.
                    m_RemoveConnectionFromGroup(nmeaConn);
                }
            }
        }

 		/// <summary>
		/// Handle FRRDT and FRWDT from the connection.
		/// </summary>
		/// <param name="nmeaConn">The sender connection.</param>
		/// <param name="nmeaSentence">The received sentence.</param>
		private void nmeaConnection_NmeaData(NmeaConnection nmeaConn, Sentence nmeaSentence)
		{
			CheckDisposed();

			// If this is a FRRDT message
			bool blnStopRegister = true;
			// Only the first FRRDT or FRWDT is handled; after it the handler unsubscribes itself,
			// and other sentences keep it subscribed.
			if (FRRDT.IsFRRDT(nmeaSentence))
			{
				FRRDT frrdt = new FRRDT(nmeaSentence);
                using (TimedReaderWriterLock.WriterLock(m_rwLockConfig, 
                    "GateGroup.nmeaConnection_NmeaData"))
                {
                    // The config is stored before DoFRRDT so that ConnectionConfig already works
                    // inside the derived call.
                    m_dicConfig[nmeaConn] = frrdt;
                }
				// Rights may be null here if the connection was already removed; the derived class
				// gets the null.
				if (DoFRRDT(nmeaConn, frrdt, ConnectionRights(nmeaConn)))
				{
				}
				else
				{
					using (TimedReaderWriterLock.WriterLock(m_rwLockConfig, 
					     "GateGroup.nmeaConnection_NmeaData"))
                    {
                        m_dicConfig.Remove(nmeaConn);
                    }
					// A false return drops the connection from the group, including its rights and
					// config.
					m_RemoveConnectionFromGroup(nmeaConn);
				}
			}
			else if (FRWDT.IsFRWDT(nmeaSentence))
			{
				FRWDT frwdt = new FRWDT(nmeaSentence);
				using (TimedReaderWriterLock.WriterLock(m_rwLockConfig, 
				    "GateGroup.nmeaConnection_NmeaData"))
                {
					m_dicConfig[nmeaConn] = frwdt;
                }
				if (DoFRWDT(nmeaConn, frwdt, ConnectionRights(nmeaConn)))
				{
				}
				else
				{
					using (TimedReaderWriterLock.WriterLock(m_rwLockConfig, 
					    "GateGroup.nmeaConnection_NmeaData"))
                    {
                        m_dicConfig.Remove(nmeaConn);
                    }
					m_RemoveConnectionFromGroup(nmeaConn);
				}
			}
			else
			{
				// Any other sentence leaves the subscription in place, so the group keeps waiting
				// for a config sentence.
				blnStopRegister = false;
			}
			if (blnStopRegister)
			{	// Stop registering for configs
				// A new delegate for the same instance method removes the existing subscription,
				// because delegates compare by target and method.
				nmeaConn.NmeaDataToWelmeRelEvent -= new NmeaConnection.NmeaDataToWelmeRelHandler(nmeaConnection_NmeaData);
			}
        }

        /// <summary>
        /// Used by derived classes to react to disconnect events.
        /// </summary>
        /// <param name="nmeaConn">The connection.</param>
        protected virtual void DoDisconnect(NmeaConnection nmeaConn)
        { }

		private void nmeaConnection_Disconnected(NmeaConnection nmeaConn)
		{
            // The derived class runs its cleanup first, while the rights and config entries still
            // exist.
            DoDisconnect(nmeaConn);
            m_RemoveConnectionFromGroup(nmeaConn);
		}

        private void m_RemoveConnectionFromGroup(NmeaConnection nmeaConn)
        {
            nmeaConn.Disconnected -= new NmeaConnection.DisconnectedHandler(nmeaConnection_Disconnected);
            nmeaConn.NmeaDataToWelmeRelEvent -= new NmeaConnection.NmeaDataToWelmeRelHandler(nmeaConnection_NmeaData);
            // The count is read right after the removal and outside any lock, so it may already be
            // stale when it is tested.
            m_connAll.Remove(nmeaConn);
            int intNoConnections = m_connAll.Count;
            using (TimedReaderWriterLock.WriterLock(m_rwLockGroupRights,
                "GateGroup.m_RemoveConnectionFromGroup"))
            {
                m_dicGroupRights.Remove(nmeaConn);
            }
            using (TimedReaderWriterLock.WriterLock(m_rwLockConfig, 
               "GateGroup.m_RemoveConnectionFromGroup"))
            {
                m_dicConfig.Remove(nmeaConn);
            }

            // The event fires each time a removal leaves zero connections, including for a
            // connection that was never in the list.
            if (intNoConnections == 0)
            {
                if (NoConnectionsInGroup != null)
                {
                    // The handler is read twice without a local copy, so an unsubscribe between
                    // the check and the call can raise NullReferenceException.
                    NoConnectionsInGroup(this);
                }
            }
        }
        #endregion // NmeaConnection Methods

        #region Helper Methods

        /// <summary>
        /// Get the rights that the specified NmeaConnection has on this group.
        /// </summary>
        /// <param name="nmeaConn">The connection.</param>
        /// <returns>The rights or null if none.</returns>
        protected GroupRights ConnectionRights(NmeaConnection nmeaConn)
        {
            GroupRights connRights = null;
            using (TimedReaderWriterLock.ReaderLock(m_rwLockGroupRights, "GateGroup.ConnectionRights"))
            {
                 // A missing entry is logged and gives null instead of throwing.
                 if (m_dicGroupRights.ContainsKey(nmeaConn))
                 {
                    connRights = m_dicGroupRights[nmeaConn];
                 }
                else
                {
                    m_nlog.Error("ConnectionRights: {0} missing in group {1}:{2}", nmeaConn, this, this.ID);
                }
            }
            return connRights;
        }

        /// <summary>
        /// Get the config that the specified NmeaConnection has on this group.
        /// </summary>
        /// <param name="nmeaConn">The connection.</param>
        /// <returns>The config or null if none.</returns>
        protected NmeaBase ConnectionConfig(NmeaConnection nmeaConn)
        {
            NmeaBase connConfig = null;
            using (TimedReaderWriterLock.ReaderLock(m_rwLockConfig, "GateGroup.ConnectionConfig"))
            {
                 // The config is only present after the first FRRDT or FRWDT has arrived, so an
                 // earlier call logs an error and returns null.
                 if (m_dicConfig.ContainsKey(nmeaConn))
                 {
                    connConfig = m_dicConfig[nmeaConn];
                 }
                else
                {
                    m_nlog.Error("ConnectionConfig: FRRDT or RDWDT missing for {0} in group {1}:{2}",
                        nmeaConn, this, this.ID);
                }
            }
            return connConfig;
        }

        #endregion // Helper Methods

		#region Impl IDisposable

        /// <summary>
        /// Called from Dispose to perform class cleanup.
        /// </summary>
        virtual protected void DoDispose()
        {
        }
		/// <summary>
		/// Implements the dispose behaviour.
		/// </summary>
		private bool m_bDisposed = false;
		/// <summary>
		/// Implements the dispose behaviour.
		/// </summary>
		private bool m_bIsDisposing = false;
		/// <summary>
		/// Dispose lock.
		/// </summary>
		private object m_objDisposeLock = new object();

		/// <summary>
		/// Used to determine if the object is disposed.
		/// </summary>
		/// <returns>True if the object is disposed.</returns>
		virtual public bool IsDisposed()
		{
			return m_bDisposed;
		}

        /// <summary>
        /// Immediately frees all resources associated with this object.
        /// </summary>
        public virtual void Dispose()
        {
            bool blnDispose = false;
            // The lock only guards the flag check; the cleanup runs outside it, so that only one
            // caller gets past this point.
            using (TimedLock lockThis = TimedLock.Lock(m_objDisposeLock))
            {	// Hinder simultaneous disposal.
                if ((m_bDisposed == false) &&
                    (m_bIsDisposing == false))
                {
                    blnDispose = true;
                    m_bIsDisposing = true;
                }
            }
            if (blnDispose)
            {	// Making sure the resources is freed only once.
                DoDispose();
                // The connection list is disposed, but the rights and config dictionaries are left
                // as they are.
                m_connAll.Dispose();
                // This is set only after cleanup, so CheckDisposed still passes while disposal is
                // running.
                m_bDisposed = true;
            }
            // Remove all eventhandlers here.
            NoConnectionsInGroup = null;
        }
		/// <summary>
		/// Throws and exception indicating that the object has been disposed.
		/// </summary>
		protected void CheckDisposed()
		{
			// The flag is read without the dispose lock.
			if(m_bDisposed)
				throw new ObjectDisposedException(GetType().ToString(), GetType().ToString()+" is disposed");
		}
		#endregion // Dispose

        #region NoConnectionsInGroupHandler

        /// <summary>
        /// Handler for NoConnectionsInGroup.
        /// </summary>
        /// <param name="gateGroup">The GateGroup.</param>
        public delegate void NoConnectionsInGroupHandler(GateGroup gateGroup);
        /// <summary>
        /// Event emitted when there are no more devices in group.
        /// </summary>
        public event NoConnectionsInGroupHandler NoConnectionsInGroup;
        
        #endregion // NoConnectionsInGroupHandler
        
        #region Member Variables
        /// <summary>
		/// Used to perform log operations.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// List of all NmeaConnections.
		/// </summary>
        private NmeaConnectionList m_connAll = new NmeaConnectionList();

        /// <summary>
        /// List of all connections with access rights.
        /// </summary>
        private Dictionary<NmeaConnection, GroupRights>  m_dicGroupRights = new Dictionary<NmeaConnection,GroupRights>();
        /// <summary>
        /// Access for m_dicGroupRights.
        /// </summary>
        private ReaderWriterLock m_rwLockGroupRights = new ReaderWriterLock();

        /// <summary>
        /// List of all connections with config.
        /// </summary>
        private Dictionary<NmeaConnection, NmeaBase> m_dicConfig = new Dictionary<NmeaConnection,NmeaBase>();
        /// <summary>
        /// Access for m_dicConfig.
        /// </summary>
        private ReaderWriterLock m_rwLockConfig = new ReaderWriterLock();

		#endregion // Member Variables
	}
}
