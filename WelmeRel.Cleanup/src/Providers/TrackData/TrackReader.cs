/*
 * Business-layer reader that creates its own TrackReaderDAO and forwards track-info queries to it.
 * It exposes the typed DAO through a virtual property that casts DaoBaseObject.
 */
using System.Collections.Generic;
using System;
using WelmeRel.Tracks;
using Privitix.DAO;
using WelmeRel.Cleanup.Providers.TrackData.DAO;

namespace WelmeRel.Cleanup.Providers.TrackData
{
  public class TrackReader : BOReaderBase
  {
    public TrackReader()
    {
      DaoBaseObject = new TrackReaderDAO();
    }

    public IEnumerable<TrackInfoBag> GetTrackInfoByPeriod( List<int> lstUserIDs, DateTime dtPeriod )
    {
      return DAO.GetTrackInfoByPeriod( lstUserIDs, dtPeriod );
    }

    protected virtual TrackReaderDAO DAO
    {
      get { return ( TrackReaderDAO )DaoBaseObject; }
    }
  }
}
