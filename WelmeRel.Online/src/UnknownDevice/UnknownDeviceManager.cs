/*
 * Thin front for failed-login storage. Each method forwards to a FailedLoginDAOSQL that is
 * obtained from GateDAOFactory on first use and kept for the life of the manager.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.UnknownDevice.DAO;

namespace WelmeRel.Online.UnknownDevice
{
        public class UnknownDeviceManager
        {
                private FailedLoginDAOSQL m_failedLoginDAO = null;

                public UnknownDeviceManager()
                {
                }

                public void AddFailedLogin(FailedLoginBag failedLogin)
                {
                        FailedLoginDAO.AddFailedLogin(failedLogin);
                }

                /// <summary>
                /// Deletes every record with the same domain, username, protocol, port and
                /// transport, not just those matching the username.
                /// </summary>
                public void RemoveFailedLoginsForUser(FailedLoginBag failedLogin)
                {
                        FailedLoginDAO.RemoveAllFailedLoginsForIDAndPort(failedLogin);
                }

                public IEnumerable<FailedLoginBag> GetAll()
                {
                        return FailedLoginDAO.GetAll();
                }

                /// <summary>
                /// Forwards to GetDistinctIDAndPortFromDate, which returns every row from dtFrom
                /// onwards, newest first.
                /// </summary>
                public IEnumerable<FailedLoginBag> GetLatestForDistinctIDAndPortFromDate(DateTime dtFrom)
                {
                        return FailedLoginDAO.GetDistinctIDAndPortFromDate(dtFrom);
                }
                
                public FailedLoginBag GetByID(int iFailedLogin)
                {
                        return FailedLoginDAO.GetByID(iFailedLogin);
                }
                private FailedLoginDAOSQL FailedLoginDAO
                {
                        get
                        {
                                // Created on first access, so a manager that is never used never
                                // asks the factory for a DAO. Each manager holds its own DAO.
                                if (m_failedLoginDAO == null)
                                {
                                        m_failedLoginDAO = GateDAOFactory.GetDAOFactory().GetFailedLoginDAO();
                                }
                                return m_failedLoginDAO;
                        }
                }
        }
}
