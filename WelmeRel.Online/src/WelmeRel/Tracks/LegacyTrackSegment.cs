/*
 * Maps a moment to a fixed-length interval counted in whole seconds from 2000-01-01 UTC and
 * shifted by an offset, and exposes the interval's index with its inclusive start and end times.
 * Two segments are equal when their interval indexes match, whatever their bounds.
 */
namespace WelmeRel.Tracks {
  using System;

  internal class LegacyTrackSegment: ITrackSegment {
    private readonly int _iInterval;
    private readonly DateTime _dtStart;
    private readonly DateTime _dtEnd;

    private static readonly DateTime _dtMillenium = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public LegacyTrackSegment(DateTime dt, int iRestartInterval, int iRestartIntervalOffset) {
      if (dt <= _dtMillenium) throw new ArgumentException("Invalid date");
      var umt = (dt - _dtMillenium);
      var iTotSeconds = (int) umt.TotalSeconds;

      // Integer division truncates, so dt falls in the interval that starts at or before it: with
      // 3600 seconds since the epoch, interval 1000 and offset 100, (3600 - 100) / 1000 = 3.
      _iInterval = (iTotSeconds - iRestartIntervalOffset) / iRestartInterval;

      var iSecondsSince2000 = (_iInterval * iRestartInterval + iRestartIntervalOffset) * TimeSpan.TicksPerSecond;
      var ticks = iSecondsSince2000 + _dtMillenium.Ticks;
      // End is the last whole second of the interval: in the example above, start is 3 * 1000 +
      // 100 = 3100 s and end is 3100 + 999 = 4099 s.
      var ticksEnd = ticks + (iRestartInterval - 1) * TimeSpan.TicksPerSecond;
      _dtStart = new DateTime(ticks);
      _dtEnd = new DateTime(ticksEnd);
    }

    /// <summary>
    /// Returns null instead of throwing for dates at or before the epoch.
    /// </summary>
    public static LegacyTrackSegment CreateMaybe(DateTime dt, int iRestartInterval, int iRestartIntervalOffset) {
      return dt > _dtMillenium ? new LegacyTrackSegment(dt, iRestartInterval, iRestartIntervalOffset) : null;
    }

    public int Interval { get { return this._iInterval; } }

    public DateTime Start { get { return this._dtStart; } }

    public DateTime End { get { return this._dtEnd; } }

    public override int GetHashCode() {
      return _iInterval.GetHashCode();
    }

    public override bool Equals(object obj) {
      var other = obj as LegacyTrackSegment;
      if (other == null) return false;

      return other._iInterval.Equals(this._iInterval);
    }
  }
}
