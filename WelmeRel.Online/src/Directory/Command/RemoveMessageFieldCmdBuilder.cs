/*
 * Builds a _RemoveMessageField command that carries the field id as text in a single FRVAL named
 * MsgFieldID, the name RemoveMessageFieldCmdExe reads.
 */
namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// Summary description for RemoveMessageFieldCmdBuilder.
	/// </summary>
	public class RemoveMessageFieldCmdBuilder : Privitix.Nmea.FRCMD
	{

        public RemoveMessageFieldCmdBuilder(int iMsgFieldID)
			: base( null, "_RemoveMessageField", Privitix.Nmea.ParameterType.Nmea, 0, null )
		{
			this.AddSentence( new Privitix.Nmea.FRVAL( "MsgFieldID", iMsgFieldID.ToString() ).ToSentence() );
		}

	}
}
