/*
 * Builds a "_Login" command either from a username and password or from an IMEI. Each given value
 * becomes an FRVAL, and null values are left out.
 */
namespace Privitix.Nmea.Command
{
	public class LoginCmdBuilder : FRCMD
	{
		public LoginCmdBuilder(string strUsername, string strPW) : base(null, "_Login") {
			if(strUsername != null)
				this.AddSentence(new FRVAL("Username", strUsername));

			// The password is passed through FRLIN.InvertString rather than sent as given.
			if(strPW != null)
				this.AddSentence(new FRVAL("PW", FRLIN.InvertString(strPW)));
		}

		public LoginCmdBuilder(string strImei) : base(null, "_Login") {
			if(strImei != null)
				this.AddSentence(new FRVAL("IMEI", strImei));
		}
	}
}
