using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Chat.Command
{
	/// <summary>
	/// Base of the device-specific _SendChatText commands. The command's arguments carry the text
	/// as FRVAL "Text" and, optionally, the pop-up flag as FRVAL "Popup" ("1" shows the text as a
	/// pop-up), as the site queues them (_SendChatText(Text=...,Popup=1)).
	/// Subclasses send the text in the device's own format on Commit.
	/// </summary>
	public abstract class SendChatTextCmdExe : OutgoingCmd
	{
		private string m_strChatText = null;
		private bool m_bPopup = false;

		public override string Name
		{
			get { return "_SendChatText"; }
		}

		public string ChatText
		{
			get { return m_strChatText; }
		}

		public bool Popup
		{
			get { return m_bPopup; }
		}

		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				if (frval.IsName("Text"))
					m_strChatText = frval.Value;
				else if (frval.IsName("Popup"))
					m_bPopup = Parser.ParseNmeaBool(frval.Value);
			}
		}

		public override void Rollback()
		{
		}
	}
}
