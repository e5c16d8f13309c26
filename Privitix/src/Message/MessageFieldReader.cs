/*
 * Caches message field definitions in memory and serves lookups by numeric ID, by namespace, and
 * by namespace plus name, while the other query methods pass straight through to the DAO. One
 * static instance holds the shared cache, and the pass-through methods throw on that instance, so
 * callers must create their own reader to use them. The cache is filled lazily by m_CacheFields on
 * the first lookup, under a writer lock with a second null check. Reset, ClearCache or the ICache
 * members discard it, so the next lookup reloads everything from the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Privitix.Message.DAO;
using Privitix.DAO;
using Privitix.Nmea.Command;
using Privitix.Threading;

namespace Privitix.Message
{
    public class MessageFieldReader : BOReaderBase, IBORepresentationReader,
        ICache
    {
        /// <summary>
        /// Casts the base DaoBaseObject, which the constructor sets to the factory's message field
        /// reader DAO.
        /// </summary>
        private MessageFieldReaderDAOSQL m_DAO
        {
            get
            {
                return (MessageFieldReaderDAOSQL) DaoBaseObject;
            }
        }

        public static MessageFieldReader GetReader()
        {
            return m_SingletonFieldReader;
        }

        public static void ClearCache()
        {
            m_SingletonFieldReader.Reset();
        }

        /// <summary>
        /// Shared instance returned by GetReader and emptied by ClearCache; only the cached lookups
        /// and cache members may be used on it.
        /// </summary>
        private static MessageFieldReader m_SingletonFieldReader = new MessageFieldReader();
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by namespace ID and field name joined with "&amp;", e.g. namespace 3 with field
        /// "hdop" gives "3&amp;hdop". Both dictionaries stay null until the first lookup and again
        /// after Reset.
        /// </summary>
        private Dictionary<string, MessageField> m_dicFieldName = null;
        private Dictionary<int, MessageField> m_dicFieldID = null;
        private ReaderWriterLock m_rwLock = new ReaderWriterLock();

        /// <summary>
        /// Constructor.
        /// </summary>
        public MessageFieldReader()
        {
            DaoBaseObject = MessageDAOFactory.GetDAOFactory().GetMessageFieldReaderDAO();
        }

		/// <summary>
		/// Load all 
		/// </summary>
		/// <returns>List with MessageField</returns>
		public virtual IEnumerable<MessageField> LoadAll()
		{
            // Blocks uncached database queries on the shared instance; a reader created with new
            // is required here.
            if(object.ReferenceEquals(this,m_SingletonFieldReader) == true)
            {
                throw new InvalidOperationException("LoadAll() can not be called in singleton mode"); 
            }

             return m_DAO.LoadAll();
        }

        public virtual IEnumerable<MessageField> GetMapped( int iApplicationID, IEnumerable<int> tagIDs )
        {
            if(object.ReferenceEquals(this,m_SingletonFieldReader) == true)
            {
                throw new InvalidOperationException("GetMapped() can not be called in singleton mode");
            }

            return m_DAO.GetMapped(iApplicationID, tagIDs);
        }

		public virtual IEnumerable<MessageField> GetMessageFieldByNamespace(string strNamespace)
		{
            if(object.ReferenceEquals(this,m_SingletonFieldReader) == true)
            {
                throw new InvalidOperationException("GetMessageFieldByNamespace() can not be called in singleton mode");
            }

            return m_DAO.GetMessageFieldByNamespace(strNamespace);
        }

        /// <summary>
        /// Get all message fields related to an application
        /// </summary>
        /// <param name="iApplicationID">Application ID to loook for the message fields.</param>
        /// <returns>A collection with IBORepresentations</returns>
        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            // Because this method is an iterator, the singleton check and the DAO query run only
            // when enumeration starts, not when the method is called.
            if(object.ReferenceEquals(this,m_SingletonFieldReader) == true)
            {
                throw new InvalidOperationException("GetByApplication() can not be called in singleton mode"); 
            }

            foreach(MessageField msgField in m_DAO.GetMapped(iApplicationID, null) )
            {
                yield return msgField;
            }
        }

        /// <summary>
        /// Returns null when no cached field has this ID.
        /// </summary>
        public MessageField? FindMessageField(int iFieldId)
		{
			m_CacheFields();
            
            MessageField? field = null;

			// The read lock lets many lookups run together but waits while Reset or m_CacheFields
			// holds the writer lock.
			using (TimedReaderWriterLock.ReaderLock(m_rwLock, "MessageFieldReader.FindMessageField"))
			{
                if(m_dicFieldID.ContainsKey(iFieldId) == true )
                {
                    field = m_dicFieldID[iFieldId];
                }
            }
            return field;
        }

		/// <summary>
		/// Scans every cached field and compares NamespaceId, so the cost grows with the total
		/// number of fields. The results are copied into a new list, so the caller enumerates them
		/// outside the lock. msgNamespace must not be null.
		/// </summary>
		public IEnumerable<MessageField> FindMessageField(MessageNamespace msgNamespace)
		{
			m_CacheFields();
			List<MessageField> lstMF = new List<MessageField>();

			using (TimedReaderWriterLock.ReaderLock(m_rwLock, "MessageFieldReader.FindMessageField"))
			{
				foreach(KeyValuePair<string, MessageField> kvp in m_dicFieldName)
				{
					if (kvp.Value.NamespaceId == msgNamespace.ID)
						lstMF.Add(kvp.Value);
				}
			}

			return lstMF;
		}
		
		public MessageField? FindMessageField(string strName, MessageNamespace msgNamespace)
		{
			m_CacheFields();

			MessageField? field = null;

			// The key is built before strName is checked, so msgNamespace must not be null. A null
			// name skips the lookup and returns null.
			string strKey = msgNamespace.ID + "&" + strName ;

			if ( strName != null )
			{
				using (TimedReaderWriterLock.ReaderLock(m_rwLock, "MessageFieldReader.FindMessageField"))
				{
					if (m_dicFieldName.ContainsKey(strKey) == true)
					{
						field = m_dicFieldName[strKey];
					}
				}
			}
            return field;
        }

        /// <summary>
        /// Find a single message filed by its name, within a particular namespace.
        /// </summary>
        /// <param name="strField">Name of the message field, such as hdop, dop.</param>
        /// <param name="strNamespace">Name of the message namespace, such as com.privitix.nmea or HL7.</param>
        /// <returns>Returns a single message field</returns>
        public MessageField? FindMessageField(string strField, string strNamespace)
        {
            // Resolves the namespace name through MessageNamespace's static cache before the keyed
            // lookup.
            return FindMessageField(strField, MessageNamespace.GetMessageNamespace(strNamespace));
        }

        /// <summary>
        /// Resets cache
        /// </summary>
        public void Reset()
        {
            // Taking the writer lock makes Reset wait for running lookups, so none of them sees a
            // dictionary disappear partway through.
            using (TimedReaderWriterLock.WriterLock(m_rwLock, "MessageFieldReader.Reset"))
            {
                m_dicFieldID = null;
                m_dicFieldName = null;
            }
        }

        private void m_CacheFields()
        {
            // The first check runs without a lock so that lookups on a filled cache skip the
            // writer lock. The second check inside the lock stops a thread that waited from
            // loading the data again after another thread has already filled it.
            if (m_dicFieldID == null)
            {
                DAOFactory.EnsureConnection();
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "MessageFieldReader.m_CacheFields"))
                {
                    if (m_dicFieldID == null)
                    {
                        // The dictionaries are built in locals and published only at the end, so
                        // readers never see a half-filled cache. The name map is assigned before
                        // the ID map, and since the outer check tests the ID map, a non-null ID
                        // map means both are set.
                        Dictionary<int, MessageField> dicFieldID = new Dictionary<int, MessageField>();
                        Dictionary<string, MessageField> dicFieldName = new Dictionary<string, MessageField>();
                        foreach (MessageField msgField in m_DAO.LoadAll())
                        {
                            string strKey = msgField.NamespaceId + "&" + msgField.Name;

                            // When the load returns duplicate keys or IDs, the first row wins and
                            // later ones are dropped.
                            if (!dicFieldName.ContainsKey(strKey))
                                dicFieldName.Add(strKey, msgField);

                            if (!dicFieldID.ContainsKey(msgField.ID))
                                dicFieldID.Add(msgField.ID, msgField);
                        }
                        m_dicFieldName = dicFieldName;
                        m_dicFieldID = dicFieldID;
                    }
                }
            }
        }

        /// <summary>
        /// Maps nine consecutive columns starting at iReadIndex, so a caller can read this block
        /// from inside a wider joined row. Column 2 holds a type name resolved with Type.GetType,
        /// which gives null for an unknown type. Column 4 maps to an empty string when NULL, and
        /// columns 7 and 8 map to null.
        /// </summary>
        public static MessageField ReaderToMessageField(System.Data.IDataReader reader, int iReadIndex)
        {
            return new MessageField(
                reader.GetInt32(0 + iReadIndex), 
                reader.GetInt32(1 + iReadIndex), 
                reader.GetString(3 + iReadIndex), 
                reader.IsDBNull(4 + iReadIndex) ? String.Empty : reader.GetString(4 + iReadIndex), 
                Type.GetType(reader.GetString(2 + iReadIndex)), 
                reader.GetString(5 + iReadIndex),
                reader.GetString(6 + iReadIndex),
                reader.IsDBNull(7 + iReadIndex) ? null : reader.GetString(7 + iReadIndex),
                reader.IsDBNull(8 + iReadIndex) ? null : reader.GetString(8 + iReadIndex));
        }
                       
        #region OA interface ICache
        /// <summary>
        /// As an explicit interface member it always clears the shared singleton cache, whichever
        /// instance received the call.
        /// </summary>
        void Privitix.Nmea.Command.ICache.Clear()
        {
            /// Intentionlly called with this. So that the OA interface 
            /// does not operate on the connection. This is because
            /// the OA interface must be able to operate on the singleton object.
            ClearCache();
        }

        void Privitix.Nmea.Command.ICache.Remove(string strKey)
        {
            /// There is no single data object that can be removed,
            /// all data must be cleared.
            ClearCache();
        }
        #endregion 
        
     }
}
