using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// The battery started charging: GL track point from field 4.
    /// </summary>
    public class LanmeRaGTBTC : LanmeRaBase
    {
        public LanmeRaGTBTC(LanmeRaSentence sSen) : base(sSen) { }
        public static bool IsGTBTC(LanmeRaSentence sSen)
        {
            return sSen != null && sSen.GetCommand(5) == "GTBTC";
        }

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            AddStatus("Charging", true);
            // Only GL sentences give a track point. Other sentences record just the charging flag.
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 4);
        }
    }
}
