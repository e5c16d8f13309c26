/*
 * Handles GTNMR sentences by parsing a track point with 7 as ParseGLTrackPoint's second argument,
 * but only when IsGL holds. Other sentences yield nothing.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTNMR : LanmeRaBase
    {
        public LanmeRaGTNMR(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTNMR(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTNMR";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 7);
        }
    }   
}
