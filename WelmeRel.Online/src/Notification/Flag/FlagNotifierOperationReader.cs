/*
 * Flag notifier operations are held as pairs of an ID and a name. FlagNotifierOperationBag carries
 * one pair. The reader lists every operation, and the writer creates operations by name and
 * removes them by ID. Each class creates its own DAO in its constructor and forwards its calls to
 * it through a protected cast property. FlagNotifier's install cleanup later keeps only the lowest
 * ID when one name occurs more than once.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.Notification.Flag
{
	#region FlagNotifierOperationBag
	
	/// <summary>
	/// Immutable value: the ID and name are fixed by the constructor.
	/// </summary>
	public struct FlagNotifierOperationBag
	{
		private int m_iFlagNotifierOperationID;
		private string m_strName;
		
		public FlagNotifierOperationBag(int iFlagNotifierOperationID, string strName): this()
		{
			m_iFlagNotifierOperationID = iFlagNotifierOperationID;
			m_strName = strName;
		}
		
		public int OperationID
		{
			get
			{
				return m_iFlagNotifierOperationID;
			}
		}
		
		public string Name
		{
			get
			{
				return m_strName;
			}
		}
	}
	

	#endregion

	#region FlagNotifierOperationReader

    public class FlagNotifierOperationReader : Privitix.DAO.BOReaderBase
	{
		
		public FlagNotifierOperationReader()
		{
			base.DaoBaseObject = new DAO.FlagNotifierOperationReaderDAOSQL();
		}
		
		protected virtual DAO.FlagNotifierOperationReaderDAOSQL DAO
		{
			get
			{
				return (DAO.FlagNotifierOperationReaderDAOSQL) DaoBaseObject;
			}
		}

        /// <summary>
        /// Whatever the DAO returns is passed through, with no ordering or filtering added here.
        /// </summary>
        public IEnumerable<FlagNotifierOperationBag> GetAll()
        {
            return DAO.GetAll();
        }
	}
	
    #endregion

	#region FlagNotifierOperationWriter

    public class FlagNotifierOperationWriter : Privitix.DAO.BOBase
    {
        public FlagNotifierOperationWriter()
        {
            this.SetDaoObject(new DAO.FlagNotifierOperationWriterDAOSQL());
        }

        protected virtual DAO.FlagNotifierOperationWriterDAOSQL DAO
        {
            get
            {
                return (DAO.FlagNotifierOperationWriterDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Returns the bag the DAO builds, which carries the new operation's ID along with the
        /// given name.
        /// </summary>
        public FlagNotifierOperationBag AddOperation(
            string strName)
        {
			return DAO.AddOperation(strName);
        }

        /// <summary>
        /// Removal is by ID alone, so other operations that share the same name are left in place.
        /// </summary>
        public void RemoveOperation(
            int iOperationID)
        {
			DAO.RemoveOperation(iOperationID);
        }
    }
    #endregion
}
