using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Chat.Command
{
	/// <summary>
	/// Base of the device-specific _SendChatText commands. The FRCMD carries the text as parameter
	/// 0 and, optionally, the pop-up flag as parameter 1 ("1" shows the text as a pop-up).
	/// Subclasses send the text in the device's own format on Commit.
	/// </summary>
	public abstract class SendChatTextCmdExe : OutgoingCmd
	{
		public override string Name
		{
			get { return "_SendChatText"; }
		}

		public string ChatText
		{
			get { return FRCMD != null ? FRCMD.GetParameter(0) : null; }
		}

		public bool Popup
		{
			get { return FRCMD != null && Parser.ParseNmeaBool(FRCMD.GetParameter(1)); }
		}

		/// <summary>
		/// Everything the command needs is in the FRCMD itself.
		/// </summary>
		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
		}

		public override void Rollback()
		{
		}
	}
}
