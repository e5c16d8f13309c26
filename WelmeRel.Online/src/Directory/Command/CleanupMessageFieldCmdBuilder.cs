/*
 * Builds the "_CleanupMessageField" command carrying one message field id, sent along the given
 * route.
 */
using Privitix.Nmea;
using Privitix.Message;

namespace WelmeRel.Online.Directory.Command
{
	public class CleanupMessageFieldCmdBuilder : FRCMD
	{
		public CleanupMessageFieldCmdBuilder( int iMsgFieldID, ROUTE route )
			: base( null, "_CleanupMessageField" )
		{
			SetRoute( route );

			AddSentence( new FRVAL( "MsgFieldID", iMsgFieldID ) );
		}
	}
}
