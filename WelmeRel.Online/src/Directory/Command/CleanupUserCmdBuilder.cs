using System.Linq;
using Privitix.Nmea;

namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// When a user is removed via UI or netmessages this command is post back received from either the
	/// UI side or the back end (whichever CirtualSubSystem that initiated the removal). This will work the
	/// other way as well. CleanupUserCmdBuilder takes care of cleanup after all the postbacks have been
	/// received so the original subsystem never recieves a welcome back-command ( command not on outgoing queue )
	/// </summary>
	public class CleanupUserCmdBuilder : FRCMD
	{
		public CleanupUserCmdBuilder( int iUserID, ROUTE route ) : this( iUserID, null, route )
		{ }

		/// <summary>
		/// The Username sentence is always added, even when strUsername is null.
		/// </summary>
		public CleanupUserCmdBuilder( int iUserID, string strUsername, ROUTE route )
			: base( null, "_CleanupUser" )
		{
			SetRoute( route );

			FRVAL FRVAL = new FRVAL( "UserID", iUserID );
			AddSentence( FRVAL.ToSentence() );

			FRVAL = new FRVAL( "Username", strUsername );
			AddSentence( FRVAL.ToSentence() );
		}
	}
}
