namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// Summary description for RemoveUserCmdBuilder.
	/// </summary>
	public class RemoveUserCmdBuilder : Privitix.Nmea.FRCMD
	{
		/// <summary>
		/// This overload always sends AppID 0 and Force false, and sends SpecialUser as given.
		/// </summary>
		public RemoveUserCmdBuilder( int iUserID, bool isSpecialUser)
		: this( iUserID, 0, false, isSpecialUser )
		{
		}
		public RemoveUserCmdBuilder( int iUserID, int iAppID )
			: this( iUserID, iAppID, false, false )
		{
		}
		public RemoveUserCmdBuilder( int iUserID, int iAppID, bool bForce )
			: this( iUserID, iAppID, bForce, false )
		{
		}
		
		
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="iUserID">The UserID of the user to remove.</param>
		public RemoveUserCmdBuilder( int iUserID, int iAppID, bool bForce, bool isSpecialUser)
		: base( null, "_RemoveUser", Privitix.Nmea.ParameterType.Nmea, 0 , null )
		{
			// the UserID
			this.AddSentence( new Privitix.Nmea.FRVAL( "UserID", iUserID ).ToSentence() );

			// the AppID
			this.AddSentence( new Privitix.Nmea.FRVAL( "AppID", iAppID ).ToSentence() );

			// Force and SpecialUser are sent as booleans; the overloads without them send false
			// for both.
			this.AddSentence( new Privitix.Nmea.FRVAL( "Force", bForce ).ToSentence() );
			this.AddSentence( new Privitix.Nmea.FRVAL( "SpecialUser", isSpecialUser).ToSentence() );

		}
	}
}
