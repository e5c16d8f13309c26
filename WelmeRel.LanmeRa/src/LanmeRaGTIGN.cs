/*
 * Every GTIGN sentence stores Ignition as true, whatever its version. Versions 02, 04 and 06
 * additionally go through ParseGLTrackPoint with 5.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Ignition ON.
    /// </summary>
    public class LanmeRaGTIGN : LanmeRaBase
    {
        public LanmeRaGTIGN(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTIGN(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTIGN";
		}

        protected override void ParseSentence(Sentence sentence)
        {
			LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            
            AddStatus("Ignition", true);

            if (sensorSen.IsVersion04 || sensorSen.IsVersion06 || sensorSen.IsVersion02)
                ParseGLTrackPoint(sentence, 5);
        }
    }    
}
