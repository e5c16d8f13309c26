/*
 * Builds a routed "_PlainText" command whose only parameter is the message. Message reads that
 * parameter back from index 0.
 */
namespace Privitix.Nmea.Command
{
    public class PlainTextCmdBuilder : FRCMD {
        private const string _PlainText = "_PlainText";

        public PlainTextCmdBuilder(ROUTE route, string strMessage) : base(null, _PlainText, new string[]{strMessage}) {
            SetRoute(route);
        }

        public string Message {
            get {
                return GetParameter(0);
            }
        }
    }
}
