using System;
using System.Collections.Generic;
using WelmeRel.Tracks;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using WelmeRel.Online.Message;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Provider
{
  /// <summary>
  /// A resolution focusing on segregating fatpoints. 
  /// </summary>
  [Loadable(Installable = true)]
  public class FatpointResolution : Resolution
  {
    //This is the array containing the bounds of the bounding box containing all messages and not within and FP
    private long[] m_lngFPBounds = null;

    //And this is the array containing the bounds of all messages and within an trip
    private long[] m_lngTIBounds = null;

    /// <summary>
    /// The first point after a reset or restore never breaks; it only records the starting state.
    /// </summary>
    private bool m_bIsFirst = true;

    private string m_strCurrentState = null;

    private DataField[] m_Provides = { new DataField("FatPointState", typeof(string)) };

    private long m_dtLastBreak = 0;

    private string m_strLastState = null;

    private DataField m_dfUserID = new DataField("UserID", typeof(int));

    private DataField m_dfUTC = new DataField("UTC", typeof(DateTime));

    private DataField m_dfTrackPoint = new DataField("TrackPoint", typeof(TrackPoint));

    public override string DisplayName
    {
      get
      {
        return "Each trip";
      }
    }

    public override bool IncludeValuesWhenBreaking
    {
      get { return true; }
    }

    /// <summary>
    /// The state of the vehicle: "run", "idle" and "sleep"
    /// </summary>
    public override DataField[] Provides
    {
      get { return m_Provides; }
    }

    protected override bool CheckBreak(ReportDataProviderContext context, DataFieldResolver fncResolver)
    {
      bool bIsInside = false;
      object oUserID = fncResolver.Invoke(m_dfUserID);

      if (oUserID is int)
      {
        TrackPoint tp = fncResolver.Invoke(m_dfTrackPoint) as TrackPoint;

        if (tp != null)
        {
          // Bounds load lazily on the first point with a track point, for the whole period of the
          // context, and stay until Reset.
          if(m_lngTIBounds == null || m_lngFPBounds == null)
          {
            context.Statistics.Profile("Resolution[Fatpoint].LoadData()");
            m_InitBounds((int) oUserID, context.Period.PeriodStart, context.Period.PeriodEnd, fncResolver, context);
            context.Statistics.EndProfile("Resolution[Fatpoint].LoadData()");
          }


          int iArrayFPIndex = -1;
          int iArrayTIIndex = -1;

          long lngCheckVal = tp.UTC.Ticks;
          bool bIsInsideFP = CheckIsInside(m_lngFPBounds, lngCheckVal, out iArrayFPIndex);
          bool bIsInsideTI = CheckIsInside(m_lngTIBounds, lngCheckVal, out iArrayTIIndex);
          
          // A point outside every trip interval is "sleep"; inside a trip it is "idle" when also
          // inside a fatpoint, otherwise "run".
          if (!bIsInsideTI)
            m_strCurrentState = "sleep";
          else
            if (bIsInsideFP)
              m_strCurrentState = "idle";
            else
              m_strCurrentState = "run";

          // Breaks when a search hit an exact bound, and the time or the state differs from the
          // last break, so a repeated point at the same bound does not break twice.
          bIsInside = !m_bIsFirst && ((iArrayFPIndex > -1 || iArrayTIIndex > -1) && (m_dtLastBreak != lngCheckVal || m_strCurrentState != m_strLastState));

          if (bIsInside || m_bIsFirst)
          {
            m_dtLastBreak = lngCheckVal;
            m_strLastState = m_strCurrentState;
          }

          m_bIsFirst = false;
        }
      }

      return bIsInside;
    }

    /// <summary>
    /// Determines whether the check int value is inside the array defined as Check[i] -> Check[i+1]
    /// </summary>
    /// <param name="array">
    /// Format: Sorted array of intervals: (StartVal, EndVal, Startval, EndVal, ...), where EndVal &gt;= StartVal
    /// </param>
    /// <param name="lngCheck">Value to be tested is it's within any of the intervals</param>
    /// <param name="inx">The index of the found value, otherwise a negative number that is the bit complement value of where the element should have been</param>
    /// <returns>True if any of the intervals hosts the testvalue</returns>
    private bool CheckIsInside(long[] array, long lngCheck, out int inx)
    {
      bool bRetVal = false;
      // The arrays are kept sorted by InitBounds, which BinarySearch needs; a miss gives the
      // complement of the insertion index.
      inx = Array.BinarySearch(array, lngCheck);

      if (array.Length == 0)
        bRetVal = false;
      // If the match is to complement Length    
      else if (inx < 0 && ~inx == array.Length)
        bRetVal = false;
      // If the match is to complement 0 
      else if (inx < 0 && ~inx == 0)
        bRetVal = false;
      // If the complement of where it's to be is an even index => it's between two intervals
      else if (inx < 0 && ~inx % 2 == 0)
        bRetVal = false;
      // If the index found is even => it's a StartVal, which is not counted as inside
      else if (inx >= 0 && inx % 2 == 0)
        bRetVal = false;
      // If the index found is odd => it is an EndVal and it is inside if EndVal != StartVal
      else if (inx >=0 && inx % 2 != 0)
      {
        // A zero-length interval such as [5,5] never counts as holding its end.
        if (array[inx-1] == array[inx])
          bRetVal = false;
        else
          bRetVal = true;
      }
      else
        bRetVal = true;

      return bRetVal;
    }

    /// <summary>
    /// Resets the resolution so that analysis starts from scratch
    /// </summary>
    public override void Reset()
    {
      // The current and last states are left as they are; only the first-point flag and the bounds
      // are cleared.
      m_dtLastBreak = 0;
      m_lngFPBounds = null;
      m_lngTIBounds = null;
      m_bIsFirst = true;
    }

    /// <summary>
    /// Saves the current execution state
    /// </summary>
    /// <returns></returns>
    public override object SaveState()
    {
      // Bounds are not saved, so a restored instance reloads them on the next point.
      return new object[] { m_bIsFirst, m_dtLastBreak, m_strLastState };
    }

    /// <summary>
    /// Restores the execution state
    /// </summary>
    /// <param name="oState"></param>
    public override void RestoreState(object oState)
    {
      object[] states = oState as object[];
      if (states != null && states.Length == 3)
      {
        if (states[0] is bool)
          m_bIsFirst = (bool)states[0];
        if (states[1] is long)
          m_dtLastBreak = (long)states[1];
        if (states[2] is string)
          m_strLastState = (string)states[2];
      }
      else if (oState is bool)
        m_bIsFirst = (bool)oState;
    }

    /// <summary>
    /// Resolves the value of the specified DataField
    /// </summary>
    /// <param name="df"></param>
    /// <returns></returns>
    public override object ResolveDataField(DataField df)
    {
      string strRetVal = null;
      if (String.Compare(df.Name, "FatPointState", StringComparison.InvariantCultureIgnoreCase) == 0)
        strRetVal = m_strCurrentState;

      return strRetVal;
    }

    private void m_InitBounds(int iUserID, DateTime dtPeriodStart, DateTime dtPeriodEnd, DataFieldResolver fncResolver, ReportDataProviderContext context)
    {
      //So what we have to do is:
      // 1. Get a list of all trips between Start of period => End of period
      // 2. Get a list of all fatpoints within the trips
      // 3. Get all messages within the trip intervals
      List<long> lsFPBounds = new List<long>();
      List<long> lsTIBounds = new List<long>();
      // The message list must be sorted by track point UTC, because BinFind and the clamping
      // further down depend on that order.
      List<GateMessage> messages = fncResolver.Invoke(new DataField("Messages", typeof(List<GateMessage>))) as List<GateMessage>;

      List<KeyValuePair<DateTime, DateTime>> trips = new List<KeyValuePair<DateTime,DateTime>>();
      List<KeyValuePair<DateTime, DateTime>> fatpoints = new List<KeyValuePair<DateTime,DateTime>>();
      bool bMayContainOverlap=false;

      List<int> ids = new List<int>(new int[] { iUserID });

      TrackInfoReader tiReader = new TrackInfoReader();
      // Notice the call to GetTrackInfoByUser will return all tracks that have datapoints
      // in the time interval. Breaking between datapoints is not currently implmented.
      List<TrackInfoBag> trackInfos = new List<TrackInfoBag>(tiReader.GetTrackInfoByUser(ids, dtPeriodStart, dtPeriodEnd));
      using (List<TrackInfoBag>.Enumerator e = trackInfos.GetEnumerator())
      {
        //Collect the fatpoints and merge overlapping trips
        while (e.MoveNext())
        {
          TrackInfoBag tib = e.Current;

          FatPointReader fpReader = new FatPointReader();
          List<FatPoint> tripFatPoints = new List<FatPoint>(fpReader.LoadByTrackInfoAndTimeSpan(tib.ID, tib.BoundingBox.MinTime, tib.BoundingBox.MaxTime));
          using (List<FatPoint>.Enumerator fpe = tripFatPoints.GetEnumerator())
          {
            while (fpe.MoveNext())
            {
              FatPoint fp = fpe.Current;
              // A fatpoint that starts at the trip's last moment is skipped, since it shows only
              // that data ended.
              if (fp.StartTime == tib.BoundingBox.MaxTime)
              {
                // Erroreneously loaded idle. This does not mean that the vehicle stopped, but that
                // no datapoints were available.
                continue;
              }
              // Fatpoints are cut to the bounds of their trip, and any that end up empty are
              // dropped.
              DateTime dtFPStart = fp.StartTime < tib.BoundingBox.MinTime ? tib.BoundingBox.MinTime : fp.StartTime;
              DateTime dtFPEnd = fp.EndTime > tib.BoundingBox.MaxTime ? tib.BoundingBox.MaxTime : fp.EndTime;

              if(dtFPStart == dtFPEnd)
                continue;

              fatpoints.Add(new KeyValuePair<DateTime,DateTime>(dtFPStart, dtFPEnd));
            }
          }

          // The non-short-circuit | keeps the whole test a single bool; a trip is merged into the
          // previous one when it overlaps it or the previous batch had DirtyCount of 10000 or
          // more.
          if (trips.Count > 0 && trips[trips.Count-1].Value >= tib.BoundingBox.MinTime | bMayContainOverlap)
          {
            // A trip that ends before the merged trip already ends adds nothing, so it is skipped
            // and does not shorten the trip.
            if (tib.BoundingBox.MaxTime < trips[trips.Count-1].Value)
              // Erroneously read => continue/outlayer/ignore this trip
              continue;
            trips[trips.Count-1] = new KeyValuePair<DateTime,DateTime>(trips[trips.Count-1].Key, tib.BoundingBox.MaxTime);
          }
          else
            trips.Add(new KeyValuePair<DateTime, DateTime>(tib.BoundingBox.MinTime, tib.BoundingBox.MaxTime));

          //>= since parts of the last batch might be in the next one
          bMayContainOverlap = tib.DirtyCount >= 10000;
        }
      }

      // Binary search for the correct messages
      using (List<KeyValuePair<DateTime,DateTime>>.Enumerator e = trips.GetEnumerator())
      {
        while(e.MoveNext())
        {
          KeyValuePair<DateTime,DateTime> tiBound = e.Current;

          // Only a message whose UTC exactly equals a trip bound is found; -1 means no message
          // sits exactly on that bound.
          int inxlower = BinFind<GateMessage>(messages, delegate(GateMessage msg) { return tiBound.Key.CompareTo(msg.TrackPoint.UTC); });
          int inxupper = BinFind<GateMessage>(messages, delegate(GateMessage msg) { return tiBound.Value.CompareTo(msg.TrackPoint.UTC); });

          DateTime dtFirst = tiBound.Key;
          DateTime dtLast = tiBound.Value;
          GateMessage firstmsg = null;
          GateMessage lastmsg = null;

          // The first/last messages are already known, and since the messages in the list
          // are contained in the ordered array of TI/FPs they can just replace the bounds.
          if (inxlower > -1)
          {
            // Without an exact upper hit, the search for a valid first message runs to the end of
            // the list.
            int count = inxupper == -1 ? messages.Count - 1 : inxupper;
            // When no message in the range is valid, FirstValid returns the message at the lower
            // bound.
            firstmsg = FirstValid(messages, inxlower, count);

            dtFirst = firstmsg.TrackPoint.UTC;
          }

          if (inxupper > -1)
          {
            int start = inxlower == -1 ? 0 : inxlower;
            lastmsg = LastValid(messages, start, inxupper);

            dtLast = lastmsg.TrackPoint.UTC;
          }

          // if the first and the last was invalid + no history => restrict to zero size
          if (firstmsg != null && !firstmsg.TrackPoint.Valid && lastmsg != null && !lastmsg.TrackPoint.Valid)
          {
            lsTIBounds.Add(firstmsg.TrackPoint.UTC.Ticks);
            lsTIBounds.Add(firstmsg.TrackPoint.UTC.Ticks);
          }
          else
          {
            lsTIBounds.Add(dtFirst.Ticks);
            lsTIBounds.Add(dtLast.Ticks);
          }
        }
      }

      // Clamp the trip bounds to the loaded messages unless the plan spans a DST change
      if (lsTIBounds.Count > 1 && messages.Count > 0)
      {
        // Sorting puts the earliest start first and the latest end last; the clamp then acts on
        // those two entries only.
        lsTIBounds.Sort();
        GateMessage firstMessage = messages[0];
        GateMessage lastMessage = messages[messages.Count - 1];
        // Across a DST change the plan edges are rounded to local midnight, so the bounds are not
        // clamped to the messages then.
        bool bDSTChanges = context.TimeZone.GetTZType(context.Plan.FirstStart).IsDST != context.TimeZone.GetTZType(context.Plan.LastEnd).IsDST;
        if (!bDSTChanges)
        {
          if (lsTIBounds[0] < firstMessage.TrackPoint.UTC.Ticks)
            lsTIBounds[0] = firstMessage.TrackPoint.UTC.Ticks;
          if (lsTIBounds[lsTIBounds.Count - 1] > lastMessage.TrackPoint.UTC.Ticks)
            lsTIBounds[lsTIBounds.Count - 1] = lastMessage.TrackPoint.UTC.Ticks;
        }
      }

      // Handle fatpoints (which is even easier than trips)
      using (List<KeyValuePair<DateTime,DateTime>>.Enumerator e = fatpoints.GetEnumerator())
      {
        while(e.MoveNext())
        {
          KeyValuePair<DateTime,DateTime> spFatpoint = e.Current;

          // A fatpoint that starts where the previous one ended extends that interval, which keeps
          // the array a strict sequence of start/end pairs.
          if (lsFPBounds.Count > 0 && lsFPBounds[lsFPBounds.Count - 1] == spFatpoint.Key.Ticks)
            lsFPBounds[lsFPBounds.Count - 1] = spFatpoint.Value.Ticks;
          else
          {
            lsFPBounds.Add(spFatpoint.Key.Ticks);
            lsFPBounds.Add(spFatpoint.Value.Ticks);
          }
        }
      }

      // Sorting keeps pairs intact only when the intervals do not overlap; CheckIsInside reads
      // even indexes as starts.
      lsFPBounds.Sort();
      m_lngFPBounds = lsFPBounds.ToArray();
      lsTIBounds.Sort();
      m_lngTIBounds = lsTIBounds.ToArray();
    }

    delegate int BinComparision<T>(T val);

    static GateMessage FirstValid(List<GateMessage> collection, int iStartInx, int iEndInx)
    {
      for (int i = iStartInx; i <= iEndInx; ++i)
        if (collection[i].TrackPoint.Valid)
          return collection[i];
      // fail and return the original messaage
      return collection[iStartInx];
    }

    static GateMessage LastValid(List<GateMessage> collection, int iStartInx, int iEndInx)
    {
      for (int i = iEndInx; i >= iStartInx; --i)
        if (collection[i].TrackPoint.Valid)
          return collection[i];
      return collection[iEndInx];
    }

    /// <summary>
    /// Returns an index where the comparison gives zero, or -1. A positive value means the target
    /// is later, so the search moves right.
    /// </summary>
    static int BinFind<T> (List<T> collection, BinComparision<T> binComparision)
    {
      int inxlower = 0;
      int inxupper = collection.Count-1;

      while (inxupper >= inxlower)
      {
        // Computed as an offset from the lower index so the sum of two large indexes cannot
        // overflow.
        int mval = ((inxupper - inxlower) / 2) + inxlower;
        int val = binComparision(collection[mval]);
        if (val == 0)
          return mval;
        if (val > 0)
          inxlower = mval + 1;
        else
          inxupper = mval - 1;
      }
      return -1;
    }
  }
}
