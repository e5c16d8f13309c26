using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Localization;
using Privitix.Time;
using TimeZone = Privitix.Localization.TimeZone;

namespace WelmeRel.Reporting.v3.Provider
{
  /// <summary>
  /// Holds a flat list of UTC instants where entries 2k and 2k+1 are the start and end of segment
  /// k, one segment per local day.
  /// </summary>
  public class ExecutionPlan
  {
    /// <summary>
    /// Not read by any code in this class.
    /// </summary>
    private static readonly TimeSpan TS_CLAMP = new TimeSpan(0, 1, 0);

    int m_iAccIncrement;
    TimeZone m_timeZone;
    List<DateTime> m_segments;
    int m_index;

    #region ctor

    private ExecutionPlan(List<DateTime> segments, int index, TimeZone timeZone)
    {
      m_timeZone = timeZone;
      m_segments = segments;
      this.m_index = index;
    }

    #endregion ctor

    /// <summary>
    /// Tells wether there are more segments to iterate over
    /// </summary>
    public bool HasSegments
    {
      get { return m_index < m_segments.Count; }
    }

    /// <summary>
    /// Creates a new ExecutionPlan contaning the next segment of time
    /// </summary>
    /// <example>
    /// The execution plan
    /// <code>
    /// ExecutionPlan plan = ExecutionPlan.Create(timeZone, start, end);
    /// while(plan.HasSegments)
    /// {
    ///   // calls to use plan.Start and plan.End
    ///   plan = plan.Next();
    /// }
    /// </code>
    /// </example>
    public ExecutionPlan Next()
    {
      // Steps two entries because each segment takes a start/end pair; HasSegments turns false
      // once the index reaches Count.
      ExecutionPlan next = new ExecutionPlan(m_segments, this.m_index + 2, m_timeZone);
      next.m_iAccIncrement = this.m_iAccIncrement;
      return next;
    }

    /// <summary>
    /// The cumulative number of days that this ExecutionPlan is incremented.
    /// </summary>
    public int AccumulatedIncrementation
    {
      get { return m_iAccIncrement; }
    }
    
    /// <summary>
    /// Creates a new ExecutionPlan for the same period of time, but extended with number of days
    /// The first and current segments are the in the same relative positions
    /// </summary>
    /// <param name="iSteps"></param>
    /// <returns></returns>
    public ExecutionPlan Increment(int iSteps)
    {
      // Rebuilds from the first start and a later last end, so the new plan gets fresh day
      // boundaries and passes again through the future cap in Create.
      ExecutionPlan inc = Create(m_timeZone, this.m_segments[0], this.m_segments[this.m_segments.Count - 1].AddDays(iSteps));
      inc.m_iAccIncrement = this.m_iAccIncrement + iSteps;
      // Keeps the current position so iteration resumes at the same segment number in the longer
      // plan.
      inc.m_index = this.m_index;
      return inc;
    }

    /// <summary>
    /// The start of the current segment in UTC
    /// </summary>
    public DateTime Start
    {
      get { return m_segments[m_index]; }
    }

    /// <summary>
    /// The end of the current segment in UTC
    /// </summary>
    public DateTime End
    {
      get { return m_segments[m_index+1]; }
    }
    
    /// <summary>
    /// The first moment of the Execution plan in UTC
    /// </summary>
    public DateTime FirstStart
    {
      get { return m_segments[0]; }
    }

    /// <summary>
    /// The last moment of the Execution plan in UTC
    /// </summary>
    public DateTime LastEnd
    {
      get { return m_segments[m_segments.Count -1]; }
    }

    /// <summary>
    /// The current segment number
    /// </summary>
    public int CurrentSegment
    {
      // Index 0 gives segment 1 and index 2 gives segment 2, so the number is one-based.
      get { return ((m_index + 2) / 2); }
    }

    /// <summary>
    /// Returns the number of segments in the ExecutionPlan
    /// </summary>
    public int TotalSegments
    {
      // Each segment takes two entries, so a plan of three local days holds six entries and
      // reports 3.
      get { return m_segments.Count / 2; }
    }

    /// <summary>
    /// Informative debug returns the current plan
    /// </summary>
    /// <example>2/9. 2010-04-12T09:00:00 -> 2010-04-13T09:00:00</example>
    public override string ToString()
    {
      return string.Format("{0}/{1}. {2:s} -> {3:s}", this.CurrentSegment, TotalSegments, Start, End);
    }

    #region static init
    
    /// <summary>
    /// Creates an ExecutionPlan from an application and a period in time
    /// </summary>
    /// <param name="iApplicationID"></param>
    /// <param name="start">The start of the period in UTC</param>
    /// <param name="end">The end of the period in UTC</param>
    /// <returns>An ExecutionPlan containing segments</returns>
    public static ExecutionPlan Create(int iApplicationID, DateTime start, DateTime end)
    {
      TimeZoneManager tzMan = new TimeZoneManager();
      TimeZone localiserTimeZone = tzMan.GetApplicationResource(iApplicationID);
      return Create(localiserTimeZone, start, end);
    }

    /// <summary>
    /// Creates an ExecutionPlan from a timezone and a period in time
    /// </summary>
    /// <param name="timeZone">The timezone to use for localisation</param>
    /// <param name="start">The start of the period in UTC</param>
    /// <param name="end">The end of the period in UTC</param>
    /// <returns>An ExecutionPlan containing segments</returns>
    public static ExecutionPlan Create(TimeZone timeZone, DateTime start, DateTime end)
    {
      // Pulls the end back in whole days until it lies no more than one day past now, so no
      // segments are built for the future.
      while (end > DateTime.UtcNow.AddDays(1))
        end = end.AddDays(-1);

      List<DateTime> times = new List<DateTime>();
      // Different offsets at the two ends mean a DST change lies between them, so both ends are
      // rounded to local midnight first.
      if (timeZone.GetUTCOffset(start) != timeZone.GetUTCOffset(end))
      {
        // Timezones do not match => have to assume DST. Localized start and end to midnight.
        start = timeZone.ToUniversalTime(TimeMath.Floor(timeZone.ToLocalTime(start), new TimeSpan(1, 0, 0, 0)));
        end = timeZone.ToUniversalTime(TimeMath.Ceiling(timeZone.ToLocalTime(end), new TimeSpan(1, 0, 0, 0)));
      }

      DateTime localStart = timeZone.ToLocalTime(start);
      // Floor and ceiling to whole local days make every segment start and end at local midnight,
      // even when the input is mid-day.
      localStart = TimeMath.Floor(localStart, new TimeSpan(1, 0, 0, 0));
      DateTime localEnd = timeZone.ToLocalTime(end);
      localEnd = TimeMath.Ceiling(localEnd, new TimeSpan(1, 0, 0, 0));
      // Local days are stepped and each boundary is converted on its own, so a DST day comes out
      // as 23 or 25 hours in UTC, not a fixed 24.
      for (; localStart < localEnd; localStart = localStart.AddDays(1))
      {
        // Neighbouring segments share a boundary: the end of one day equals the start of the next.
        times.Add(timeZone.ToUniversalTime(localStart));
        times.Add(timeZone.ToUniversalTime(localStart.AddDays(1)));
      }
      // An empty or reversed period gives no entries, and HasSegments is false from the start.
      return new ExecutionPlan(times, 0, timeZone);
    }

    #endregion static init
  }
}
