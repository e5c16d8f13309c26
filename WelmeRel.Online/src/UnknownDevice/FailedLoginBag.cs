/*
 * Read-only record of one failed login attempt. It holds when the attempt happened, which
 * protocol, port and transport received it, the client address, and the domain, username and
 * password that were offered. All values are set once in the constructor and exposed through
 * getters only.
 */
using Privitix.Json.Rpc;
using System;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using WelmeRel.Online.UnknownDevice.DAO;

namespace WelmeRel.Online.UnknownDevice
{
        public class FailedLoginBag
        {
                private DateTime m_dtFailedLogin;
                /// <summary>
                /// 0 for an attempt not yet read from the database, as FailedLoginService passes
                /// when it builds one.
                /// </summary>
                private int m_iFailedLoginID = 0;
                private string m_strProtocolStringID = null;
                private int m_iPort = 0;
                private string m_strTransport = null;
                private string m_strClientAddress = null;
                private string m_strDomain = null;
                private string m_strUsername = null;
                private string m_strPassword = null;

                /// <summary>
                /// Takes nine arguments in a fixed order that FailedLoginDAOSQL and
                /// FailedLoginService both rely on, so any reordering must be made in every caller.
                /// </summary>
                public FailedLoginBag(int iFailedLoginID, DateTime dtFailedLogin, string strProtocolStringID, int iPort, string strTransport, string strClientAddress, string strDomain, string strUsername, string strPassword)
                {
                        this.m_iFailedLoginID =	iFailedLoginID;
                        this.m_dtFailedLogin = dtFailedLogin;
                        this.m_strProtocolStringID = strProtocolStringID;
                        this.m_iPort = iPort;
                        this.m_strTransport = strTransport;
                        this.m_strClientAddress = strClientAddress;
                        this.m_strDomain = strDomain;
                        this.m_strUsername = strUsername;
                        this.m_strPassword = strPassword;
                }

                public int FailedLoginID
                {
                        get
                        {
                                return m_iFailedLoginID;
                        }
                }
                /// <summary>
                /// Compared with the stored date in FailedLoginDAOSQL.AddFailedLogin; only a newer
                /// value replaces the stored record.
                /// </summary>
                public DateTime FailedLoginDate
                {
                        get
                        {
                                return m_dtFailedLogin;
                        }
                }

                /// <summary>
                /// Null when the connection had no protocol. Null key fields are matched with IS
                /// NULL in the DAO query.
                /// </summary>
                public string ProtocolStringID
                {
                        get
                        {
                                return m_strProtocolStringID;
                        }
                }
                /// <summary>
                /// 0 when no listener was found for the connection.
                /// </summary>
                public int Port
                {
                        get
                        {
                                return m_iPort;
                        }
                }

                public string Transport
                {
                        get
                        {
                                return m_strTransport;
                        }
                }

                /// <summary>
                /// Not part of the lookup key, so a newer attempt from another address with the
                /// same key overwrites it.
                /// </summary>
                public string ClientAddress
                {
                        get
                        {
                                return m_strClientAddress;
                        }
                }

                public string Domain
                {
                        get
                        {
                                return m_strDomain;
                        }
                }
                public string Username
                {
                        get
                        {
                                return m_strUsername;
                        }
                }
                /// <summary>
                /// Held as given; FailedLoginViewBag exposes only whether it is non-empty.
                /// </summary>
                public string Password
                {
                        get
                        {
                                return m_strPassword;
                        }
                }

               
        }
}
