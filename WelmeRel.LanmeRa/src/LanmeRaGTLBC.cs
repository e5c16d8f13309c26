/*
 * Handles GTLBC sentences by passing the sentence to ParseGTTrackPoint with -2 as a second
 * argument, unlike the other GT handlers, which call the one-argument form.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTLBC : LanmeRaBase
    {
        public LanmeRaGTLBC(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTLBC(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTLBC";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            ParseGTTrackPoint(sentence, -2);
        }        
    }
}
