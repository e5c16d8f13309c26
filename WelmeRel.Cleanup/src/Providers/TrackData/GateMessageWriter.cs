/*
 * Static entry point that asks CleanupDAOFactory for the concrete GateMessageDAO on each call,
 * forwards the track data ID list, cutoff and batch size, and returns its deleted-row count.
 */
using WelmeRel.Cleanup.Providers.DAO;
using WelmeRel.Cleanup.Providers.TrackData.DAO;
using Privitix.DAO;
using System;
using System.Collections.Generic;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData
{
  public class GateMessageWriter : BOBase
  {
    public static int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount) 
    {
      GateMessageDAO gateMessageDAO = CleanupDAOFactory.GetDAOFactory().GetGateMessageDAO();
      return gateMessageDAO.RemoveGateMessagesByPeriod(lstTrackDataIDs, dtPeriod, iCount);
    }
  }
}
