/*
 * Serializable snapshot of session data: the application ID, session ID, user ID and name, a hash,
 * and the applications keyed by their ID. The constructors fix every value, and getters expose
 * them. The five-argument constructor sets the session ID to an empty string.
 */
using System;
using System.Collections.Generic;

using Privitix.Serialization;

namespace Privitix.Directory
{
    [Serialize]
    public struct SessionBag
    {
        #region private vars
        private int m_iApplicationId;
        private string m_strSessionID;
        private int m_iUserId;
        private string m_strUserName;
        private string m_strHash;

        private IDictionary<int, ApplicationBag> m_applications;
        #endregion



        #region Public Members

        public SessionBag(int iApplicationId, string strSessionID, int iUserId, string strUserName, string strHash, IEnumerable<ApplicationBag> applications)
        {
            m_iApplicationId = iApplicationId;
            m_strSessionID = strSessionID;
            m_iUserId = iUserId;
            m_strUserName = strUserName;
            m_strHash = strHash;
            // Applications are copied into a new dictionary keyed by app.ID. Two entries with the
            // same ID make Dictionary.Add throw an ArgumentException, and a null applications
            // sequence throws a NullReferenceException in the foreach.
            m_applications = new Dictionary<int, ApplicationBag>();
            foreach (var app in applications)
            {
                m_applications.Add(app.ID, app);
            }
            
        }

        public SessionBag(int iApplicationId, int iUserId, string strUserName, string strHash, IEnumerable<ApplicationBag> applications)
            : this(iApplicationId, string.Empty, iUserId, strUserName, strHash, applications) { }

        [Serialize("ApplicationId")]
        public int ApplicationId
        {
            get { return m_iApplicationId; }
            
        }

        [Serialize("SessionId")]
        public string SessionId
        {
            get { return m_strSessionID; }
        }

        [Serialize("UserId")] 
        public int UserId { get { return m_iUserId; } }

        [Serialize("UserName")] 
        public string UserName { get { return m_strUserName; } }

        [Serialize("Hash")] 
        public string Hash { get { return m_strHash; } }

        /// <summary>
        /// The dictionary itself is returned, not a copy, so callers can change its entries. A
        /// default-constructed SessionBag returns null here.
        /// </summary>
        [Serialize("Applications")]
        public IDictionary<int, ApplicationBag> Applications { get { return m_applications; } }


        #endregion
    }
}
