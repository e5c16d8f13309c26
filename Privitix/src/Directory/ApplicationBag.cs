/*
 * Immutable snapshot of an application's listing data, returned by ApplicationReader queries and
 * marked for serialization. Every constructor chains to the eleven-argument one and fills in what
 * it leaves out: a licensed user count of 0, a null BOType, an empty privileges dictionary, or
 * null matches in the privileges overload. Because this is a struct, default(ApplicationBag) has
 * null references and zero numbers.
 */
using System;
using System.Collections.Generic;

using Privitix.Serialization;

namespace Privitix.Directory
{
    /// <summary>
    /// Application read only struct
    /// </summary>
    [Serialize]
    public struct ApplicationBag
    {
        /// <summary>
        /// Create Application readonly data struct
        /// </summary>
        /// <param name="iID"></param>
        /// <param name="strName"></param>
        /// <param name="strDescription"></param>
        /// <param name="iMaxUsers"></param>
        /// <param name="iUserCount"></param>
        /// <param name="dtExpire"></param>
        /// <param name="dtCreated"></param>
        public ApplicationBag(
                            int iID, 
                            string strName, 
                            string strDescription, 
                            int iMaxUsers,
                            int iUserCount,
                            DateTime dtExpire, 
                            DateTime dtCreated,
                            Dictionary<string, List<string>> matches
                            )
            : this(iID, strName, strDescription, iMaxUsers, iUserCount, 0, dtExpire, dtCreated, matches, null, new Dictionary<string, string>()) { }

        /// <summary>
        /// Adds the licensed user count; BOType stays null and privileges start empty.
        /// </summary>
        public ApplicationBag(
                  int iID,
                  string strName,
                  string strDescription,
                  int iMaxUsers,
                  int iUserCount,
                  int iLicUserCount,
                  DateTime dtExpire,
                  DateTime dtCreated,
                  Dictionary<string, List<string>> matches
                  )
            : this(iID, strName, strDescription, iMaxUsers, iUserCount, iLicUserCount, dtExpire, dtCreated, matches, null, new Dictionary<string, string>()) { }

        /// <summary>
        /// Takes a BOType but no licensed count, which is set to 0.
        /// </summary>
        public ApplicationBag(
                            int iID,
                            string strName,
                            string strDescription,
                            int iMaxUsers,
                            int iUserCount,
                            DateTime dtExpire,
                            DateTime dtCreated,
                            Dictionary<string, List<string>> matches,
                            string strBOType
                            )
            : this(iID, strName, strDescription, iMaxUsers, iUserCount, 0, dtExpire, dtCreated, matches, strBOType, new Dictionary<string, string>()) { }

        public ApplicationBag(
                           int iID,
                           string strName,
                           string strDescription,
                           int iMaxUsers,
                           int iUserCount,
                           int iLicUserCount,
                           DateTime dtExpire,
                           DateTime dtCreated,
                           Dictionary<string, List<string>> matches,
                           string strBOType
                           )
            : this(iID, strName, strDescription, iMaxUsers, iUserCount, iLicUserCount, dtExpire, dtCreated, matches, strBOType, new Dictionary<string, string>()) { }


        /// <summary>
        /// The only short overload that sets privileges; matches is null here, so Matches returns
        /// null for bags built this way.
        /// </summary>
        public ApplicationBag(
                            int iID,
                            string strName,
                            string strDescription,
                            int iMaxUsers,
                            int iUserCount,
                            DateTime dtExpire,
                            DateTime dtCreated,
                            string strBOType,
                            Dictionary<string, string> privileges
                            )
            : this(iID, strName, strDescription, iMaxUsers, iUserCount, 0, dtExpire, dtCreated, null, strBOType, privileges) { }

        /// <summary>
        /// Stores the arguments by plain assignment, so the dictionaries passed in are the same
        /// instances the getters return.
        /// </summary>
        public ApplicationBag(
                  int iID,
                  string strName,
                  string strDescription,
                  int iMaxUsers,
                  int iUserCount,
                  int iLicUserCount,
                  DateTime dtExpire,
                  DateTime dtCreated,
                  Dictionary<string, List<string>> matches,
                  string strBOType,
                  Dictionary<string, string> privileges
                  )
        {
            m_iID = iID;
            m_strName = strName;
            m_strDescription = strDescription;

            m_iMaxUsers = iMaxUsers;
            m_iUserCount = iUserCount;
            m_iLicUserCount = iLicUserCount;

            m_dtExpire = dtExpire;
            m_dtCreated = dtCreated;
            m_matches = matches;

            m_strBOType = strBOType;

            m_privileges = privileges;
        }
		
        /// <summary>
        /// Application Id
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
        }

        [Serialize]
        /// <summary>
        /// Readonly. Application Name
        /// </summary>
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        [Serialize]
        /// <summary>
        /// Readonly. Application Description
        /// </summary>
        public string Description
        {
            get
            {
                return m_strDescription;
            }
        }

        /// <summary>
        /// An empty dictionary, not null, unless a caller passes null to an overload that takes
        /// privileges.
        /// </summary>
        [Serialize]
        /// <summary>
        /// Readonly. Application User Privileges Data
        /// </summary>
        public Dictionary<string, string> Privileges
        {
            get
            {
                return m_privileges;
            }
        }

        /// <summary>
        /// Max Users allowed.
        /// </summary>
        public int MaxUsers
        {
            get
            {
                return m_iMaxUsers;
            }
        }

        /// <summary>
        /// Readonly. Number of users currently in this application
        /// </summary>
        public int UserCount
        {
            get
            {
                return m_iUserCount;
            }
        }

        /// <summary>
        /// Returns the same value as UserCount; it has no field of its own.
        /// </summary>
        public int TotalUserCount
        {
            get { return UserCount; }
        }

        /// <summary>
        /// Zero for the overloads that take no licensed count.
        /// </summary>
        public int LicensedUserCount
        {
            get
            {
                return m_iLicUserCount;
            }
        }

        /// <summary>
        /// Readonly. Application expire date/time
        /// </summary>
        public DateTime Expire
        {
            get
            {
                return m_dtExpire;
            }
        }
		
		 /// <summary>
        /// Readonly. Application creation date/time
        /// </summary>
        public DateTime Created
        {
            get
            {
                return m_dtCreated;
            }
        }

        /// <summary>
        /// Null for bags built with the privileges overload.
        /// </summary>
        public Dictionary<string, List<string>> Matches
        {
            get
            {
                return m_matches;
            }
        }

        /// <summary>
        /// Null unless one of the overloads that take a BOType was used.
        /// </summary>
        [Serialize("BOType")]
        public string BOType
        {
            get { return m_strBOType; }
        }

        #region Private Member Variables
        private int m_iID;
        private string m_strName;
        private string m_strDescription;
        private int m_iMaxUsers;
        private int m_iUserCount;
        private int m_iLicUserCount;
        private DateTime m_dtExpire;
        private DateTime m_dtCreated;
        private Dictionary<string, List<string>> m_matches;
        private string m_strBOType;
        private Dictionary<string, string> m_privileges;
        #endregion
    }
}
