/*
 * Static entry points that fetch a SessionDAO from the cleanup DAO factory on each call and
 * forward a batched delete to it, returning the number of rows removed.
 */
using Privitix.DAO;
using WelmeRel.Cleanup.Providers.DAO;
using WelmeRel.Cleanup.Providers.Session.DAO;
using System;

namespace WelmeRel.Cleanup.Providers.Session
{
  public class SessionWriter : BOBase
  {
    public static int RemoveSessionsByPeriod( DateTime dtPeriod, int iCount )
    {
      SessionDAO sDAO = CleanupDAOFactory.GetDAOFactory().GetSessionDAO();
      return sDAO.RemoveSessionsByPeriod( dtPeriod, iCount );
    }

    public static int RemoveCommandsByPeriod( DateTime dtPeriod, int iCount )
    {
      SessionDAO sDAO = CleanupDAOFactory.GetDAOFactory().GetSessionDAO();
      return sDAO.RemoveCommandsByPeriod( dtPeriod, iCount );
    }
  }
}
