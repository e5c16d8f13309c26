/*
 * Builds the "_CleanupApplication" command for one application id along the given route;
 * CleanupApplicationCmdExe performs the removal.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Directory.Command
{
	public class CleanupApplicationCmdBuilder : FRCMD
	{
		public CleanupApplicationCmdBuilder( int iApplicationId, ROUTE route )
			: base( null, "_CleanupApplication" )
		{
			SetRoute( route );

			FRVAL FRVAL = new FRVAL( "ApplicationID", iApplicationId.ToString() );
			AddSentence( FRVAL.ToSentence() );
		}
	}
}
