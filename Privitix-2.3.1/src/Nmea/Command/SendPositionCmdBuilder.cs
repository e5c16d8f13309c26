/*
 * Builds a "_SendPosition" NMEA command. Its two parameters are the recorder ID (0 by default) and
 * "1" or "0" for whether the point is valid, followed by an FRPOS sentence.
 */
using Privitix.Geo;

namespace Privitix.Nmea.Command
{
	/// <summary>
	/// Summary description for SendPositionCmdBuilder.
	/// </summary>
	public class SendPositionCmdBuilder : FRCMD
	{
		public SendPositionCmdBuilder(TrackPoint tp) : this(tp, 0) {
		}

		public SendPositionCmdBuilder(TrackPoint tp, int iTrackRecorderID) : base(null, "_SendPosition", ParameterType.Nmea, 0, new string[]{iTrackRecorderID.ToString(), tp != null && tp.Valid ? "1" : "0"}) {
			// Add TrackPoint
			this.AddSentence(new FRPOS(tp, null));
		}		
	}
}
