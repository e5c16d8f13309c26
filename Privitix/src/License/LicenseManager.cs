/*
 * Works out whether the installed licenses cover the registered users. Reload runs from the
 * constructor and loads every ServerLicense. It verifies each one with the built-in key and a
 * usage check, skips duplicates, express licenses and one excluded ID, and sums the licensed users
 * of the rest. It then gets the registered-user count from the user DAO and compares the two. The
 * properties report the state cached by the last Reload, so Reload must run again after licenses
 * or users change. CheckValid turns an invalid state into MaxAllowedUsersException.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections;

using NLog;
using NLog.Targets;

using Privitix.DAO;
using Privitix.License;
using Privitix.License.DAO;

namespace Privitix.License
{
    public class LicenseManager
    {
        #region Class members
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private bool m_bIsExpress = false;
        private bool m_bValid = false;
        private int m_iMaxUsers = 0;
        private int m_iRegUser = 0;

        private DateTime m_dtFirstUserCreated = DateTime.MinValue;
        private TimeSpan m_tsTrialPeriod = new TimeSpan(30, 0, 0, 0, 0);
        #endregion

        #region Constructors
        public LicenseManager()
        {
            m_init();
        }
        private void m_init()
        {
            this.Reload();
        }
        #endregion

        #region Properties
        public bool IsExpress
        {
            get { return m_bIsExpress; }
        }

        public bool TrailExpieredAndNoLicense
        {
            get
            {
                return false;
            }
        }

        public bool IsValid
        {
            get { return m_bValid; }
        }
        public int MaximumAllowedUsers
        {
            get { return m_iMaxUsers; }
        }

        /// <summary>
        /// True once registered users reach or pass the maximum, but never while no user is
        /// registered. For example, maximum 5 with 5 registered gives 0 &lt;= 0 and true; maximum 1
        /// with 0 registered gives false.
        /// </summary>
        public bool NoMoreUserAllowed 
        {
            get { return (m_iMaxUsers - m_iRegUser) <= 0 && m_iRegUser > 0; }
        }
        public int UsersThatRequiresLicense
        {
            get { return m_iRegUser; }
        }


        /// <summary>
        /// Passed to GetNoneExpressUserCount whenever an express license was found.
        /// </summary>
        public int UserCountCoveredByExpressLicense
        {
            get
            {
                return 2;
            }
        }
        #endregion

        #region Public Functions



        /// <summary>
        /// Reloads the validation of the license used be the GPG server
        /// </summary>
        public void Reload()
        {
            // m_bValid starts true and is cleared only by the user-count comparison at the end.
            int iSumLicensedUser = 0;
            m_bValid = true;

            m_bIsExpress = false;

            // IDs of licenses already added to the sum, as strings, used to skip a license stored
            // more than once.
            System.Collections.ArrayList arrLicenseIDs = new ArrayList();

            LicenseReader licenseReader = new LicenseReader();
            foreach (ServerLicense serverLic in licenseReader.LoadAll<ServerLicense>())
            {
                // The built-in key must be set before IsValid, because License.IsValid throws
                // KeyNotSetException without one.
                serverLic.SetInternalKey();
                LicenseUsageCheck licUsage = new LicenseUsageCheck();
                if (serverLic.IsValid && licUsage.IsValid(serverLic))
                {
                    // Only licenses that reach the Add below are recorded, so a repeated express
                    // or excluded license is not reported as a duplicate.
                    if (arrLicenseIDs.Contains(serverLic.LicenseID.ToString()))
                    {
                        m_nlog.Warn("Same license found twice in DB (skipped). {0}", serverLic);                        
                        continue;
                    }

                    //Look after express desc
                    if (serverLic.Description.IndexOf("WelmeRel Express License") == 0)
                    {
                        m_bIsExpress = true;
                        m_nlog.Info("Express license found");                        
                        continue;
                    }

                    // A license whose ID contains this fixed GUID text is left out of the sum.
                    string strExpired = "00000000-0000-0000-0000-000100a98ac7";
                    if (serverLic.LicenseID.ToString().IndexOf(strExpired) != -1)
                    {
                        m_nlog.Info("Excluded expired license {0}", serverLic.LicenseID);
                        continue;
                    }


                    arrLicenseIDs.Add(serverLic.LicenseID.ToString());
                    iSumLicensedUser += serverLic.LicensedUsers;
                }
                else
                {
                    m_nlog.Warn("One of the installed licenses are invalid (skipped). {0}", serverLic);
                }
            }

           
            if (m_bValid)
            {
                UserSearchDAOSQL dao = LicenseDAOFactory.GetDAOFactory().GetUserSearchDAOSQL();
                m_iRegUser = 0;
                try
                {
                    if (IsExpress)
                    {
                        // With an express license, the count comes from GetNoneExpressUserCount,
                        // given the number of users the express license covers.
                        m_iRegUser = dao.GetNoneExpressUserCount(UserCountCoveredByExpressLicense);
                        m_nlog.Info("Here {0}", m_iRegUser);
                    }
                    else
                    {
                        m_iRegUser = dao.GetLicenseUsers();
                    }

                    m_dtFirstUserCreated = dao.GetFirstUserCreated();
                }
                catch (InvalidCastException)
                {
                    DatabaseException e = new DatabaseException("Unable to read users table.");
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    throw e;
                }

                //Get max users
                if (iSumLicensedUser == 0)
                {
                    iSumLicensedUser = 1;
                }
                m_iMaxUsers = iSumLicensedUser;

                // The comparison is strictly greater, so a registered count equal to the maximum
                // is still valid; NoMoreUserAllowed reports that same case as full.
                if (m_iRegUser > iSumLicensedUser)
                {
                    m_bValid = false;
                }

                m_nlog.Info("Registered Users: {0}, Max Users: {1}", m_iRegUser, m_iMaxUsers);
            }
        }

        /// <summary>
        /// Checks wether the current config allows registration of another user.	
        /// </summary>
        public void CheckValid()
        {
            // Uses the state from the last Reload and does not count users again.
            if (!IsValid)
            {
                throw new MaxAllowedUsersException("Maximum number of licenses reached. Please contact your system administrator.");
            }
        }

        /// <summary>
        /// Counts one application's users from the DAO on every call, leaving the cached totals
        /// untouched. It depends on IsExpress, which the constructor's Reload has already set.
        /// </summary>
        public int GetUsersThatRequiresLicense(int iApplicationID)
        {
            int iRegUser = 0;
            try
            {
                UserSearchDAOSQL dao = LicenseDAOFactory.GetDAOFactory().GetUserSearchDAOSQL();
                if (IsExpress)
                {
                    iRegUser = dao.GetNoneExpressUserCount(UserCountCoveredByExpressLicense, iApplicationID);
                    m_nlog.Info("Application {0} none express user count {1}", iApplicationID, iRegUser);
                }
                else
                {
                    iRegUser = dao.GetLicenseUsers(iApplicationID);
                }


            }
            catch (InvalidCastException)
            {
                DatabaseException e = new DatabaseException("Unable to read users table.");
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw e;
            }

            m_nlog.Info("Users that requires license in application {0}: {1}", iApplicationID, iRegUser);
            return iRegUser;
        }
        #endregion
    }
}
