/*
 * Static entry point that asks CleanupDAOFactory for the concrete GateMessageRecordLatestDAO on
 * each call, forwards the age cutoff and batch size, and returns its deleted-row count.
 */
using WelmeRel.Cleanup.Providers.DAO;
using WelmeRel.Cleanup.Providers.TrackData.DAO;
using Privitix.DAO;
using System;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData
{
  public class GateMessageRecordLatestWriter : BOBase
  {
    public static int RemoveGateMessageRecordsByPeriod(DateTime dtPeriod, int iCount) 
    {
      GateMessageRecordLatestDAO gateMessageRecordLatestDAO = CleanupDAOFactory.GetDAOFactory().GetGateMessageRecordLatestDAO();
      return gateMessageRecordLatestDAO.RemoveGateMessageRecordsByPeriod(dtPeriod, iCount);
    }
  }
}
