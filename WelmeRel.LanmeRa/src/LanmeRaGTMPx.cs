/*
 * One class serves both GTMPF and GTMPN, and IsGTMPx accepts either. ParseSentence checks the
 * command again, setting PowerDisconnected to true for GTMPF and false for GTMPN.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Main Power OFF or Main power ON message.
    /// </summary>
    public class LanmeRaGTMPx : LanmeRaBase
    {
        public LanmeRaGTMPx(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTMPx(LanmeRaSentence sSen)
		{
            return sSen != null && (sSen.GetCommand(5) == "GTMPF" || sSen.GetCommand(5) == "GTMPN");
		}

        protected override void ParseSentence(Sentence sentence)
        {
			LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.GetCommand(5) == "GTMPF")
            {
                AddStatus("PowerDisconnected", true);
            }   
            else if (sensorSen.GetCommand(5) == "GTMPN")
            {
                AddStatus("PowerDisconnected", false);
            }

            // Only IsVersion06 sentences also get a track point, parsed with 4; others carry just
            // the power status.
            if (sensorSen.IsVersion06)
                ParseGLTrackPoint(sentence, 4);
        }
    }   
}
