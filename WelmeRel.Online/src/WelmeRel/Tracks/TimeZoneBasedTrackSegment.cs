/*
 * Builds a segment covering one local calendar day in a locale's time zone, holding that day's
 * start and end as shifted instants. A daylight-saving change inside the day widens one bound by
 * the offset difference. Segments are equal and hash alike by start time alone.
 */
namespace WelmeRel.Tracks {
  using System;
  using Privitix.Localization;

  internal class TimeZoneBasedTrackSegment : ITrackSegment {
    private readonly DateTime _dtStart;
    private readonly DateTime _dtEnd;

    public TimeZoneBasedTrackSegment(DateTime dt, Locale locale) {
      if (locale == null) throw new ArgumentNullException("locale");
      _GetTrackInfoStartStop(dt, locale, out _dtStart, out _dtEnd);
    }

    /// <summary>
    /// Returns null only for DateTime.MinValue; a null locale still throws ArgumentNullException
    /// from the constructor.
    /// </summary>
    public static TimeZoneBasedTrackSegment CreateMaybe(DateTime dt, Locale locale) {
      return dt != DateTime.MinValue ? new TimeZoneBasedTrackSegment(dt, locale) : null;
    }

    /// <summary>
    /// Packs the stored start's own year, month and day into a yyyymmdd-style integer, e.g. month
    /// 3, day 7 gives Y*10000 + 307.
    /// </summary>
    public int Interval { get { return this._dtStart.Year * 10000 + this._dtStart.Month * 100 + this._dtStart.Day; } }

    public DateTime Start { get { return this._dtStart; } }

    public DateTime End { get { return this._dtEnd; } }

    /// <summary>
    /// Calculates the start and stop time of a track
    /// </summary>
    private void _GetTrackInfoStartStop(DateTime dtTP, Locale locale, out DateTime dtStart, out DateTime dtEnd) {
      // The offset is in seconds, as its use with AddSeconds shows.
      double dblUTCOffset = locale.TimeZone.GetUTCOffset(dtTP);

      // Shifts to local time, truncates to midnight and shifts back: with offset 3600 and a point
      // at 10:30, local is 11:30, midnight is 00:00, so start is 23:00 of the previous day and end
      // 23:00 of the same day.
      dtStart = dtTP.AddSeconds(dblUTCOffset).Date.AddSeconds(-dblUTCOffset); // starttime
      dtEnd = dtTP.AddSeconds(dblUTCOffset).Date.AddDays(1).AddSeconds(-dblUTCOffset); // endtime

      // daylightsavings compensation
      // When "spring forward" we need to add a day
      // when "fall back" we need to subtract a day
      var dblUTCOffsetEnd = locale.TimeZone.GetUTCOffset(dtEnd.AddHours(1.0));
      var dblUTCOffsetStart = locale.TimeZone.GetUTCOffset(dtStart.AddHours(-1.0));

      // Differing offsets one hour outside each bound mean a transition lies in the day; the bound
      // on the side whose offset differs from the point's is moved by the difference, e.g. start
      // offset 3600, end offset 7200, point offset 7200 moves start by 3600 s.
      if (dblUTCOffsetStart != dblUTCOffsetEnd) {
        if (dblUTCOffset == dblUTCOffsetEnd) {
          dtStart = dtStart.AddSeconds(dblUTCOffsetEnd - dblUTCOffsetStart); // extend
        } else if (dblUTCOffset == dblUTCOffsetStart) {
          dtEnd = dtEnd.AddSeconds(dblUTCOffsetStart - dblUTCOffsetEnd); // extend
        }
      }

      // Leaves End one millisecond before the next day's start so adjacent segments do not
      // overlap.
      dtEnd = dtEnd.AddMilliseconds(-1); // server rounds off upp
    }

    public override int GetHashCode() {
      return _dtStart.GetHashCode();
    }

    public override bool Equals(object obj) {
      var other = obj as TimeZoneBasedTrackSegment;
      if (other == null) return false;

      return other._dtStart.Equals(this._dtStart);
    }
  }
}
