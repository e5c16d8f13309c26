namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// Command that will remove the application using the <see cref="RemoveApplicationCmdExe"/> command to do it.
	/// </summary>
	/// <seealso cref="RemoveApplicationCmdExe"/>
	public class RemoveApplicationCmdBuilder : Privitix.Nmea.FRCMD
	{

		/// <summary>
		/// Constructs the command builder and prepares the command for execution.
		/// </summary>
		/// <param name="iApplicationId">
		/// ID of the application that is to be removed.
		/// </param>
		public RemoveApplicationCmdBuilder(int iApplicationId) 
		: base(null, "_RemoveApplication", Privitix.Nmea.ParameterType.Nmea, 0, null)
		{
			// The application ID is sent under the name ApplicationID, which
			// RemoveApplicationCmdExe matches case-insensitively.
			Privitix.Nmea.FRVAL frVal = new Privitix.Nmea.FRVAL("ApplicationID", iApplicationId);
			this.AddSentence(frVal.ToSentence());
		}
	}
}
