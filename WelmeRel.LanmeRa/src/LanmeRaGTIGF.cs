/*
 * Stores Ignition as false for every GTIGF sentence, before any version check. Only sentences with
 * IsVersion02, 04 or 06 also get a track point, parsed with 5 as the second argument.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Ignition OFF.
    /// </summary>
    public class LanmeRaGTIGF : LanmeRaBase
    {
        public LanmeRaGTIGF(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTIGF(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTIGF";
		}

        protected override void ParseSentence(Sentence sentence)
        {
			LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            
            AddStatus("Ignition", false);

            if (sensorSen.IsVersion04 || sensorSen.IsVersion06 || sensorSen.IsVersion02)
                ParseGLTrackPoint(sentence, 5);
        }
    }    
}
