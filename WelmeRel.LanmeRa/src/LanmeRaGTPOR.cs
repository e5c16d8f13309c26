/*
 * Reads a GTPOR sentence into a track point only. IsGL sentences go through ParseGLTrackPoint with
 * 7, and all others go through ParseGTTrackPoint, so each sentence gets exactly one parse attempt.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTPOR : LanmeRaBase
    {
        public LanmeRaGTPOR(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTPOR(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTPOR";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 7);
            else
            {
                ParseGTTrackPoint(sentence);
            }
        }        
    }   
}
