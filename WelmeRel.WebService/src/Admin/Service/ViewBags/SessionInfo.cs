/*
 * Copies a directory session's ID, owning user name and three timestamps into a serializable view
 * bag, either through the session constructor or property by property.
 */
using System;
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class SessionInfo : Privitix.Web.ViewBag
  {
    int m_iID;
    string m_strUsername;
    /// <summary>
    /// Timestamp, Expires and Created stay at DateTime.MinValue unless set.
    /// </summary>
    DateTime m_dtTimestamp;
    DateTime m_dtExpires;
    DateTime m_dtCreated;

    public SessionInfo()
    {
    }

    /// <summary>
    /// Reads session.User.Username without null checks, so a null session or a session whose User
    /// is null throws a NullReferenceException here.
    /// </summary>
    public SessionInfo(Privitix.Directory.Session session)
    {
      ID = session.ID;
      Username = session.User.Username;
      Timestamp = session.TimeStamp;
      Expires = session.Expires;
      Created = session.Created;
    }

    [Serialize("id")]
    public int ID
    {
      get { return m_iID; }
      set { m_iID = value; }
    }

    [Serialize()]
    public string Username
    {
      get { return m_strUsername; }
      set { m_strUsername = value; }
    }

    [Serialize()]
    public DateTime Timestamp
    {
      get { return m_dtTimestamp; }
      set { m_dtTimestamp = value; }
    }

    [Serialize()]
    public DateTime Expires
    {
      get { return m_dtExpires; }
      set { m_dtExpires = value; }
    }

    [Serialize()]
    public DateTime Created
    {
      get { return m_dtCreated; }
      set { m_dtCreated = value; }
    }
  }
}
