using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Battery alarm of the GT devices, laid out like their other reports.
    /// </summary>
    public class LanmeRaGTBAT : LanmeRaBase
    {
        public LanmeRaGTBAT(LanmeRaSentence sSen) : base(sSen) { }
        public static bool IsGTBAT(LanmeRaSentence sSen)
        {
            return sSen != null && sSen.GetCommand(5) == "GTBAT";
        }

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            AddStatus("Low Battery", true);
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 5);
            else
                ParseGTTrackPoint(sentence);
        }
    }
}
