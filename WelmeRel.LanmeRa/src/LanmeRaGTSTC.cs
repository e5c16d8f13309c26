/*
 * Handles GTSTC sentences: when IsGL holds, a track point is parsed with 5 as ParseGLTrackPoint's
 * second argument. Otherwise nothing is added.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTSTC : LanmeRaBase
    {
        public LanmeRaGTSTC(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTSTC(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTSTC";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 5);
        }        
    }   
}
