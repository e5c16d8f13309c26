using System;

namespace Privitix.Nmea.Command
{
	/// <summary>
	/// Summary description for TemplateCmdBuilder.
	/// </summary>
	public class TemplateCmdBuilder : FRCMD
	{
		public TemplateCmdBuilder(string strCommandName, ROUTE route) : base(null, strCommandName) {
			this.SetRoute(route);
		}

		public void AddFRVAL(FRVAL val) {
			this.AddSentence(val);
		}

		#region Static methods
		/// <summary>
		/// Parses text such as "Reboot(Delay=5, Mode=x)": the name is taken from before "(", and
		/// the arguments are comma-separated name=value pairs up to the first ")". That example
		/// gives FRVALs Delay=5 and Mode=x. Any failure is rethrown as a FormatException.
		/// </summary>
		public static TemplateCmdBuilder ParseCommand(string strCommand, ROUTE route) {
			TemplateCmdBuilder templateCmdBuilder = null;

			try {
				// Split
				string[] strsSplit = strCommand.Split('(');

				// Create
				templateCmdBuilder = new TemplateCmdBuilder(strsSplit[0].Trim(), route);

				// Split arguments
				if(strsSplit.Length > 1 && strsSplit[1].Length > 0) {
					// Remove ')' and split
					string[] strsArgs = strsSplit[1].Substring(0, strsSplit[1].IndexOf(')')).Split(',');

					// Extract and create FRVAL from each argument
					foreach(string strArg in strsArgs) {
						// Split to get name and value
						string[] strsNameValue = strArg.Split('=');
						// Arguments without exactly one "=" are skipped, so a value can contain
						// neither "=" nor ",".
						if(strsNameValue.Length == 2)
							templateCmdBuilder.AddSentence(new FRVAL(strsNameValue[0].Trim(), strsNameValue[1].Trim()));
					}
				}
			}
			catch(Exception ex) {
				throw new FormatException("Could not parse '" + strCommand + "'", ex);
			}

			return templateCmdBuilder;
		}
		#endregion
	}
}
