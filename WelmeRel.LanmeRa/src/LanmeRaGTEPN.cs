/*
 * For GTEPN sentences, a track point is parsed with 4 as ParseGLTrackPoint's second argument only
 * when IsGL holds. Any other sentence adds no data.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTEPN : LanmeRaBase
    {
        public LanmeRaGTEPN(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTEPN(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTEPN";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 4);
        }
    }

}
