/*
 * Reports geofence events as GeofenceID and GeofenceAlert statuses, both stored as doubles.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTGEO : LanmeRaBase
    {
        public LanmeRaGTGEO(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTGEO(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTGEO";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            // Versions 04 and 06 take both values from ParseReportID and ParseReportType with 5.
            // They add no track point, and they add nothing when either call returns null.
            if (sensorSen.IsVersion04 || sensorSen.IsVersion06)
            {
                int? id = ParseReportID(sentence, 5);
                int? type = ParseReportType(sentence, 5);
                if (id != null && type != null)
                {
                    AddStatus("GeofenceID", (double)(int)id);
                    AddStatus("GeofenceAlert", (double)(int)type);
                }
            }
            else
            {
				// Other sentences read fields 3 and 4 directly with double.Parse, then parse a
				// track point.
				AddStatus("GeofenceID", double.Parse(sentence.GetField(3)));
				AddStatus("GeofenceAlert", double.Parse(sentence.GetField(4)));

                ParseGTTrackPoint(sentence);
            }
        }
    }

}
