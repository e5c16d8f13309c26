/*
 * Stores and reads failed login attempts in the failed_login table. A record is identified by
 * domain, username, protocol string ID, port and transport. AddFailedLogin and
 * RemoveAllFailedLoginsForIDAndPort both select by that key through
 * CreateSQLSelectFailedLoginsForIDAndPort. The read methods fill the DAO's own table and turn each
 * row into a FailedLoginBag with m_DataRowToBag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Privitix.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.UnknownDevice.DAO
{
        public abstract class FailedLoginDAOSQL : DAOBase
        {
                public FailedLoginDAOSQL()
                      : base("failed_login")
                { }


                /// <summary>
                /// Only a login newer than the stored one is written. With a stored date of 10:00,
                /// an attempt at 09:59 is dropped, while one at 10:05 overwrites the fields through
                /// the base-row setters and is saved by Update.
                /// </summary>
                public void AddFailedLogin(FailedLoginBag failedLogin)
                {
                        Fill(CreateSQLSelectFailedLoginsForIDAndPort(failedLogin));
                        // With no matching row, MinValue lets any real attempt date through.
                        DateTime latestDate = DateTime.MinValue;

                        if (this.BaseDataRow != null)
                        {
                                latestDate = this.GetUtcDateTime("failed_login_date");
                        }

                        if (failedLogin.FailedLoginDate > latestDate)
                        {
                                this.SetUtcDateTime("failed_login_date", failedLogin.FailedLoginDate);
                                this.SetString("domain", failedLogin.Domain);
                                this.SetString("username", failedLogin.Username);
                                this.SetString("password", failedLogin.Password);
                                this.SetString("protocol_string_id", failedLogin.ProtocolStringID);
                                this.SetInteger("port", failedLogin.Port);
                                this.SetString("transport", failedLogin.Transport);
                                this.SetString("client_address", failedLogin.ClientAddress);

                                this.Update();
                        }


                }

                /// <summary>
                /// Marks each row with the same key as deleted, and Update then removes them from
                /// the database. If nothing matches, there is nothing to delete.
                /// </summary>
                public void RemoveAllFailedLoginsForIDAndPort(FailedLoginBag failedLogin)
                {
                        string sql = CreateSQLSelectFailedLoginsForIDAndPort(failedLogin);

                        Fill(sql);

                        foreach (DataRow currentRow in this.BaseTable.Rows)
                        {
                                currentRow.Delete();
                        }
                        
                        this.Update();
                }

                public IEnumerable<FailedLoginBag> GetAll()
                {
                        string strSql = "SELECT * FROM failed_login ORDER BY failed_login_date DESC";
                        Fill(strSql);

                        // Rows are read lazily from this DAO's BaseTable. The query runs when
                        // enumeration starts, and another Fill on the same instance during
                        // enumeration changes what is returned.
                        foreach (DataRow currentRow in this.BaseTable.Rows)
                        {
                                yield return m_DataRowToBag(currentRow);
                        }
                }

                public IEnumerable<FailedLoginBag> GetDistinctIDAndPortFromDate(DateTime dtFrom)
                {
                        // Returns every row dated at or after dtFrom, newest first; the query does
                        // no grouping by key.
                        string strSql = "SELECT * FROM failed_login WHERE failed_login_date >= " + BuildDateTimeString(dtFrom) + " ORDER BY failed_login_date DESC";
                        Fill(strSql);

                        foreach (DataRow currentRow in this.BaseTable.Rows)
                        {
                                yield return m_DataRowToBag(currentRow);
                        }
                }

                public FailedLoginBag GetByID(int iFailedLoginID)
                {
                        Fill("SELECT * FROM failed_login WHERE failed_login_id=" + iFailedLoginID);

                        // Returns the first row, or null when no row has that ID.
                        foreach (DataRow currentRow in this.BaseTable.Rows)
                        {
                                return m_DataRowToBag(currentRow);
                        }

                        return null;
                }

                private string EscapeStringOrNullColumnNamePart(string strValue, string strColumnName)
                {
                        // A null value becomes IS NULL, because an equality comparison with NULL
                        // never matches in SQL. A null domain gives "domain IS NULL"; a username
                        // of "u1" gives "username='u1'".
                        return strValue == null ? strColumnName + " IS NULL" : strColumnName + "='" + EscapeString(strValue) + "'";
                }

                /// <summary>
                /// For Domain null, Username "u1", ProtocolStringID "p1", Port 5000 and Transport
                /// "tcp", this yields "... WHERE domain IS NULL AND username='u1' AND
                /// protocol_string_id='p1' AND port=5000 AND transport='tcp' ORDER BY
                /// failed_login_date DESC". The client address and password are not part of the
                /// key.
                /// </summary>
                private string CreateSQLSelectFailedLoginsForIDAndPort(FailedLoginBag failedLogin)
                {
                        string [] stringParts = new string [5];

                        stringParts [0] = EscapeStringOrNullColumnNamePart(failedLogin.Domain, "domain");
                        stringParts[1] = EscapeStringOrNullColumnNamePart(failedLogin.Username, "username");
                        stringParts[2] = EscapeStringOrNullColumnNamePart(failedLogin.ProtocolStringID, "protocol_string_id");
                        stringParts[3] = "port=" + failedLogin.Port;
                        stringParts[4] = EscapeStringOrNullColumnNamePart(failedLogin.Transport, "transport");

                        return "SELECT * FROM failed_login WHERE " + string.Join(" AND ", stringParts) + " ORDER BY failed_login_date DESC";
                }

                private FailedLoginBag m_DataRowToBag(DataRow row)
                {
                        // The argument order must match the FailedLoginBag constructor: id, date,
                        // protocol, port, transport, client address, domain, username, password.
                        FailedLoginBag failedLogin = new FailedLoginBag(
                                this.GetInteger("failed_login_id", row),
                                this.GetUtcDateTime("failed_login_date", row),
                                this.GetString("protocol_string_id", row),
                                this.GetInteger("port", row),
                                this.GetString("transport", row),
                                this.GetString("client_address", row),
                                this.GetString("domain", row),
                                this.GetString("username", row),
                                this.GetString("password", row));

                        return failedLogin;
                }
        }
}
