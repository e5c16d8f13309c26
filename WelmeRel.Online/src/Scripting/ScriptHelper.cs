using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Helpers of the script editors' test runs.
    /// </summary>
    public static class ScriptHelper
    {
        /// <summary>
        /// Reads the test track point an editor sends, in the form a TrackPoint serializes to:
        /// {"pos":{"lng":..,"lat":..,"alt":..},"vel":{"speed":..,"heading":..},"utc":..,"valid":..}.
        /// The point is rebuilt through its constructor, so a point at 0,0 or without a position
        /// is not valid.
        /// </summary>
        public static TrackPoint ParseTrackPointJson(string strTrackPoint)
        {
            TrackPoint tp = Privitix.Serialization.Json.Deserialize<TrackPoint>(strTrackPoint);
            return new TrackPoint(tp.Position, tp.Velocity, tp.UTC, tp.Valid);
        }
    }
}
