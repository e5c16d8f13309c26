/*
 * Handles GTEPF sentences by parsing a track point with 4 as ParseGLTrackPoint's second argument,
 * but only when IsGL holds. Other sentences yield nothing.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTEPF : LanmeRaBase
    {
        public LanmeRaGTEPF(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTEPF(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTEPF";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 4);
        }
    }

}
