using System;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Battery low: the battery voltage in field 4 and the GL track point from field 5.
    /// </summary>
    public class LanmeRaGTBPL : LanmeRaBase
    {
        public LanmeRaGTBPL(LanmeRaSentence sSen) : base(sSen) { }
        public static bool IsGTBPL(LanmeRaSentence sSen)
        {
            // The command sits at position 5 of the sentence. A null sentence counts as no match
            // instead of throwing.
            return sSen != null && sSen.GetCommand(5) == "GTBPL";
        }

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            AddStatus("Low Battery", true);
            if (sensorSen.IsGL)
            {
                double val = 0;
                // The invariant culture lets "3.7" parse the same on any server locale. If field 4
                // does not parse, only the voltage is skipped; the track point is still read.
                if (Double.TryParse(sensorSen.GetField(4), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                {
                    AddStatus("BatteryVoltage", val);
                }
                ParseGLTrackPoint(sentence, 5);
            }
            else
                ParseGTTrackPoint(sentence);
        }
    }
}
