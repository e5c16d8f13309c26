using System;
using System.Collections;
using System.Threading;

using Privitix.Directory;
using Privitix.DAO;
using Privitix.Threading;

using WelmeRel.Online.Net;

using NLog;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// Class to serve NmeaConnections with access to GateGroups. 
	/// This class should be used by the protocols or server to tranparently give access to GateGroups.
	/// </summary>
	abstract public class GateGroupManager : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Class constructor.
		/// </summary>
		protected GateGroupManager()
			: base()
		{
		}
		#endregion // Constructors

		#region Methods

        /// <summary>
		/// Load all user's groups.
        /// </summary>
		/// <param name="gateUser">The users identity.</param>
		/// <returns>A GateGroupCollection with the users groups.</returns>
		abstract protected GateGroupCollection LoadGateGroups(GateUser gateUser);
        #endregion //Methods


		#region Connection Methods

		/// <summary>
		/// Get this connection in the right groups.
		/// </summary>
		/// <param name="nmeaConnection">The connection.</param>
		public virtual void AddNmeaConnection(NmeaConnection nmeaConnection)
		{
			try
			{
				CheckDisposed();
				// Null is reported as ArgumentException and then rethrown by the catch below.
				if (nmeaConnection == null) 
				{
					throw new ArgumentException("nmeaConnection may not be null");
				}
                // Groups depend on the user, so only an authenticated session can be placed.
                if (nmeaConnection.Session == null)
                {
                    throw new ConnectionNotAuthenticatedException("Connection must be authenticated before it is added to the group manager.");
                }
                GateGroupCollection colNewGroups = LoadGateGroups(nmeaConnection.GateUser);
                if (colNewGroups != null)
                {
                    m_Merge(colNewGroups, nmeaConnection);
                }
            }
			catch (Exception err)
			{
				m_nlog.ErrorException(err.GetType().ToString(), err);
				// throw err resets the stack trace to this line; the full trace is only in the log
				// entry above.
				throw err;
			}
		}

		private void m_Merge(GateGroupCollection colNew, NmeaConnection nmeaConnection)
		{
			GateGroup gateGroupFound = null;
			int idxDBGroup = 0;
			int iGroupCount = 0;

			for (int idxNewGroup = 0; idxNewGroup < colNew.Count; idxNewGroup++) 
			{
				gateGroupFound = null;
				GateGroup gateGroupDB = (GateGroup)colNew[idxNewGroup];
				iGroupCount = 0;

				// Try to find the GateGroup in existing list
				using (TimedReaderWriterLock.ReaderLock(m_rwGroups, "GateGroupManager.m_Merge"))
				{
					// IndexOf relies on GateGroup equality, so a freshly loaded group matches one
					// already in the list when they compare equal.
					idxDBGroup = m_listGroups.IndexOf(gateGroupDB);
					if(idxDBGroup != -1) 
					{
						gateGroupFound = (GateGroup)m_listGroups[idxDBGroup];
					}
					else
					{
						// Upgrading the lock can briefly release it, so another thread may add the
						// same group in between; the list is searched again under the writer lock.
						using (TimedReaderWriterLock.UpgradeToWriterLock(m_rwGroups, "GateGroupManager.m_Merge"))
						{
							idxDBGroup = m_listGroups.IndexOf(gateGroupDB);
							if (idxDBGroup != -1)
							{
								gateGroupFound = (GateGroup)m_listGroups[idxDBGroup];
							}
							else
							{
								m_listGroups.Add(gateGroupDB);
								// This groupCount may not be consistent with list added to.
								iGroupCount = m_listGroups.Count;
								gateGroupFound = gateGroupDB;
								// The manager subscribes only for newly listed groups, so it never holds
								// two handlers on one group.
								gateGroupFound.NoConnectionsInGroup += new GateGroup.NoConnectionsInGroupHandler(m_NoConnectionsInGroup);
							}
						}
					}
                }
				
                // Fill the GateGroup with the NmeaConnection.
                gateGroupFound.AddNmeaConnection(nmeaConnection);
                
				// A count of zero means an existing group was reused, so the log entry is only
				// written for new groups.
				if (iGroupCount != 0) 
				{
					m_nlog.Info("Group count = {0}, Name {1}, Type {2}", iGroupCount, gateGroupDB, gateGroupDB.GetType().ToString());
                }
            }
		}
        #endregion // Methods
        
		#region GateGroup Callbacks
        /// <summary>
        /// Removes the GateGroup that triggered this event.
        /// </summary>
		private void m_NoConnectionsInGroup(GateGroup gateGroup)
		{
			CheckDisposed();
			int intGroupCount = 0;
            using (TimedReaderWriterLock.WriterLock(m_rwGroups, "GateGroupManager.m_NoConnectionsInGroup"))
            {
				// The group is removed from the list but not disposed here.
				m_listGroups.Remove(gateGroup);
				// This groupCount may not be consistent with list added to.
				intGroupCount = m_listGroups.Count;
			}
			m_nlog.Info("Group count = {0}, Name {1}, Type {2}", intGroupCount, gateGroup, gateGroup.GetType().ToString());
		}
		#endregion // GateGroup Callbacks

		#region Impl IDisposable
        /// <summary>
		/// Must be implemented by subclasses to perform cleanup actions.
		/// </summary>
		public virtual void DoDispose()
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
                // DynamicIterator is used to walk the list because disposing a group can raise
                // NoConnectionsInGroup and change the list during the loop.
                DynamicIterator diter = new DynamicIterator(m_listGroups);
                foreach (GateGroup g in diter)
                {
                    g.Dispose();
                }
    			m_bDisposed = true;
            }
        }
		/// <summary>
		/// Throws and exception indicating that the object has been disposed.
		/// </summary>
		protected void CheckDisposed()
		{
			if(m_bDisposed)
				throw new ObjectDisposedException(GetType().ToString(), "Object is disposed");
		}
		#endregion // Dispose

		#region Member Variables
		/// <summary>
		/// Used to perform log operations.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// List of all GateGroups.
		/// </summary>
		private ArrayList m_listGroups = new ArrayList();
		/// <summary>
		/// Access to the group list.
		/// </summary>
		private ReaderWriterLock m_rwGroups = new ReaderWriterLock();
		#endregion // Member Variables
	}
}
