using System;
using System.Collections;

using Privitix.ObjectEvent;
using Privitix.Message.DAO;
using Privitix.Templating;
using Privitix.Serialization;
using Privitix.Threading;

namespace Privitix.Message
{
	/// <summary>
	/// Represents a message namespace in the database.
	/// </summary>
	[Serialize()]
    public class MessageNamespace : Privitix.DAO.BOItem
    {
        public static readonly string WELMEREL_SERVER_NAMESPACE = "WelmeRel";

        private static object _oLock = new object();
        /// <summary>
        /// Process-wide caches shared by all threads; lookups run without the lock and only writes
        /// take it.
        /// </summary>
        private static Hashtable _htByName = new Hashtable(20);
        private static Hashtable _htByID = new Hashtable(20);
		private static MessageNamespace _nsDefault = null;

        /// <summary>
        /// Gets the message namespace with the specified name.
        /// </summary>
        /// <param name="strName">Name of the namespace.</param>
        /// <returns>MessageNamespace object with the specified name.</returns>
        public static MessageNamespace GetMessageNamespace(string strName)
        {
            MessageNamespace msgNamespace = _htByName[strName] as MessageNamespace;
            if (msgNamespace == null)
            {
                msgNamespace = new MessageNamespace();
                msgNamespace.LoadByName(strName);
                //ensure it is read only
                msgNamespace._bIsReadOnly = true;

                using (TimedLock tl = TimedLock.Lock(_oLock, "MessageNamespace.GetMessageNamespace"))
                {
                    /// Check if some one else added the message namespace while it did the (long)
                    /// database call.
                    if (_htByName.ContainsKey(strName))
                    {
                        msgNamespace = _htByName[strName] as MessageNamespace;
                    }
                    else
                    {
                        _htByName[strName] = msgNamespace;
                        // Indexed by ID too, so a lookup by ID finds the same shared instance.
                        _htByID[msgNamespace.ID] = msgNamespace;
                    }
                }
            }
            return msgNamespace;
        }

		/// <summary>
		/// Gets the message namespace with the specified ID
		/// </summary>
		/// <param name="iID">ID of the message namespace</param>
		/// <returns>Message namespace</returns>
		public static MessageNamespace GetMessageNamespace(int iID)
		{
			MessageNamespace msgNamespace = _htByID[iID] as MessageNamespace;
			if (msgNamespace == null)
			{
				msgNamespace = new MessageNamespace();
				msgNamespace.LoadByID(iID);
				// Ensure it is read only
				msgNamespace._bIsReadOnly = true;

				using (TimedLock tl = TimedLock.Lock(_oLock, "MessageNamespace.GetMessageNamespace"))
				{
					/// Check if some one else added the message namespace while it did the (long)
					/// database call.
					if (_htByID.ContainsKey(iID))
					{
						msgNamespace = _htByID[iID] as MessageNamespace;
					}
					else
					{
						// The name is read from the loaded row so both tables point to the same
						// instance.
						_htByName[msgNamespace.Name] = msgNamespace;
						_htByID[msgNamespace.ID] = msgNamespace;
					}
				}
			}
			return msgNamespace;
		}


        /// <summary>
        /// Clears the cache of known namespaces.
        /// </summary>
        public static void ClearCache()
        {
            using (TimedLock tl = TimedLock.Lock(_oLock, "MessageNamespace.ClearCache"))
            {
                _htByID.Clear();
                _htByName.Clear();
				// The default namespace is cleared too, or it would keep pointing at a stale
				// instance.
				_nsDefault = null;
            }
        }


        /// <summary>
        /// Empty constructor. This will create an empty object.
        /// This is only useful if the object will be populated 
        /// using details from the database directly through the
        /// LoadByName method.
        /// </summary>
        public MessageNamespace() :
            this(null, null)
        {
        }


        /// <summary>
        /// Is instance is read only?
        /// </summary>
        public bool _bIsReadOnly = false;


        /// <summary>
        /// Holds the cached value for the instance
        /// </summary>
        private int _iID = 0;

        /// <summary>
        /// Holds the cached value for the instance
        /// </summary>
        private string _strName = null;

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="strName">Namespace name.</param>
        /// <param name="strDescription">Description of the namespace</param>
        public MessageNamespace(string strName, string strDescription)
        {
            SetDaoObject(MessageDAOFactory.GetDAOFactory().GetMessageNamespaceDAO(strName, strDescription));
        }

		/// <summary>
		/// Loads the message namespace from the database given its name.
		/// </summary>
		/// <param name="strName">Name of the message namespace.</param>
        public virtual void LoadByName(string strName)
        {
            m_CheckReadOnly();
            DAO.LoadByName(strName);

            _strName = strName;
        }

        /// <summary>
        /// Check if the instance is read only and if so throw exception.
        /// </summary>
        private void m_CheckReadOnly()
        {
            if (_bIsReadOnly)
                throw new InvalidOperationException("MessageNamespace object is read only");
        }


        /// <summary>
        /// Gets ID of this instance
        /// </summary>
        /// <returns></returns>
        public override int ID
        {
            get
            {
                // Zero means "not yet read"; a real ID of zero is re-read from the base every
                // time.
                if (_iID == 0)
                    _iID = base.ID;

                return _iID;
            }
        }


        /// <summary>
        /// Name of this instance
        /// </summary>
        [Serialize()]
        public virtual string Name
        {
            get
            {
                // Cached after the first read; setter and LoadByName keep it current.
                if (_strName == null)
                    _strName = DAO.Name;

                return _strName;
            }

            set
            {
                m_CheckReadOnly();
                DAO.Name = value;

                _strName = value;
            }
        }

		/// <summary>
		/// Description of this instance
		/// </summary>
		public virtual string Description
		{
			get
			{
				return DAO.Description;
			}

			set
			{
				m_CheckReadOnly();
				DAO.Description = value;
			}
		}

        /// <summary>
        /// Protocol to use when decoding messages. Example string formatting protocols.
        /// </summary>
        [Serialize("protocolId")]
        public virtual string ProtocolID
        {
            get
            {
               return DAO.ProtocolID;
            }

            set
            {
                m_CheckReadOnly();
                DAO.ProtocolID = value;
            }
        }
        /// <summary>
        /// Returns a MessageNamespace object with the name WelmeRel.
        /// </summary>
        /// <returns>Object with the name WelmeRel.</returns>
        public static MessageNamespace GetDefaultNamespace()
        {
            // Not locked: two threads may both load it, but both get the instance cached by
            // GetMessageNamespace.
            if (_nsDefault == null)
                _nsDefault = GetMessageNamespace(WELMEREL_SERVER_NAMESPACE);

            return _nsDefault;
        }

        protected virtual MessageNamespaceDAOSQL DAO
        {
            get
            {
                return (MessageNamespaceDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Gets a string representation of the instance 
        /// </summary>
        /// <returns>The name of the instance if it is not null or empty, otherwise its class name</returns>
        public override string ToString()
        {
            if(!String.IsNullOrEmpty(Name))
			    return Name;
			else
				return base.ToString();
        }

        public override bool Equals(object obj)
        {
            MessageNamespace msgNamespace = obj as MessageNamespace;
            // Instances with a nonzero ID are equal by ID; unsaved ones fall back to reference
            // equality.
            if (ID != 0 && msgNamespace != null)
                return ID == msgNamespace.ID;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash stays the base one even though Equals compares IDs, so two equal instances
            // with different references can give different hashes.
            return base.GetHashCode();
        }
    }
}
