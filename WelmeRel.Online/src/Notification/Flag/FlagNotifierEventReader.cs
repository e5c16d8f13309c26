/*
 * Flag events are read and written as pairs of an operation ID and a gate event ID.
 * FlagNotifierEventBag carries one such pair. The reader queries event IDs and user IDs for an
 * operation name, and the writer adds and removes pairs. Each class builds its own DAO in its
 * constructor and reaches it through a protected cast property, and its public methods pass their
 * arguments straight through to that DAO.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.Notification.Flag
{
	#region FlagNotifierEventBag
	
	/// <summary>
	/// Immutable: the fields are set only in the constructor and exposed through getters alone.
	/// </summary>
	public struct FlagNotifierEventBag
	{
		private int m_iFlagNotifierOperationID;
		private long m_iGateEventID;
		
		public FlagNotifierEventBag(int iFlagNotifierOperationID, long iGateEventID): this()
		{
			m_iFlagNotifierOperationID = iFlagNotifierOperationID;
			m_iGateEventID = iGateEventID;
		}
		
		public int OperationID
		{
			get
			{
				return m_iFlagNotifierOperationID;
			}
		}
		
		public long EventID
		{
			get
			{
				return m_iGateEventID;
			}
		}
	}
	

	#endregion

	#region FlagNotifierEventReader

    public class FlagNotifierEventReader : Privitix.DAO.BOReaderBase
	{
		
		public FlagNotifierEventReader()
		{
			base.DaoBaseObject = new DAO.FlagNotifierEventReaderDAOSQL();
		}
		
		protected virtual DAO.FlagNotifierEventReaderDAOSQL DAO
		{
			get
			{
				return (DAO.FlagNotifierEventReaderDAOSQL) DaoBaseObject;
			}
		}

		/// <summary>
		/// Returns the DAO's sequence as is, with no copying or filtering here.
		/// </summary>
		public IEnumerable<long> GetIDsByOperationAndUser(string strOperation, int iUserID)
		{
			return DAO.GetIDsByOperationAndUser(strOperation, iUserID);
		}

		/// <summary>
		/// Passes the operation name and application ID to the DAO and returns its user IDs
		/// unchanged.
		/// </summary>
		public IEnumerable<int> GetUsersWithNewMessages(string strOperation, int iApplicationID)
		{
			return DAO.GetUsersWithNewMessages(strOperation, iApplicationID);
		}		
	}
	
	#endregion

	#region FlagNotifierEventWriter

    /// <summary>
    /// Adds and removes event flags of an operation.
    /// </summary>
    public class FlagNotifierEventWriter : Privitix.DAO.BOBase
	{
		public FlagNotifierEventWriter() 
		{
			this.SetDaoObject(new DAO.FlagNotifierEventWriterDAOSQL());
		}

		protected virtual DAO.FlagNotifierEventWriterDAOSQL DAO
		{
			get
			{
				return (DAO.FlagNotifierEventWriterDAOSQL) DaoBaseObject;
			}
		}

		/// <summary>
		/// FlagNotifier.Notify calls this with its OperationID and the event's stored LongID.
		/// </summary>
		public void AddEvent(
			int iOperationID, 
			long iEventID)
		{
			DAO.AddEvent(iOperationID, iEventID);
		}		

		/// <summary>
		/// FlagNotifier.NotifyEnd calls this to undo the pair written by AddEvent.
		/// </summary>
		public void RemoveEvent(
			int iOperationID,
			long iEventID)
		{
			DAO.RemoveEvent(iOperationID, iEventID);
		}
	}
	
	#endregion
}
