/*
 * Builds a routed "_PollPosition" command, adding Transport and then Transport2 as FRVAL sentences
 * only when each is non-null. With both null, only the route is set.
 */
namespace Privitix.Nmea.Command
{
	/// <summary>
	/// Summary description for PollPosition.
	/// </summary>
	public class PollPosition : FRCMD
	{
		public PollPosition(ROUTE route, string strTransport, string strTransport2) : base(null, "_PollPosition") {
            // Set route
            this.SetRoute(route);

			// Add sentences
			if(strTransport != null)
				this.AddSentence(new FRVAL("Transport", strTransport).ToSentence());

			if(strTransport2 != null)
				this.AddSentence(new FRVAL("Transport2", strTransport2).ToSentence());
        }
    }
}
