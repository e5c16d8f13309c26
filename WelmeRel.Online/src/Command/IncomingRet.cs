using Privitix.Nmea;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// Return command for a command that exists in the WelmeRel namspace.
	/// </summary>
	public abstract class IncomingRet : GateCmd
	{

		private FRERR m_err = null;

		/// <summary>
		/// Returns false. A return is always incoming.
		/// </summary>
		public override bool Outgoing
		{
			get { return false; }
		}

		/// <summary>
		/// Empty implementation for an incoming command. This is because a command that comes in
		/// is complete once ProcessText has been invoked.
		/// </summary>
		public override void Commit()
		{
		}

		/// <summary>
		/// Process sentence.
		/// </summary>
		/// <param name="sentence"></param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			// Sentences that are not FRERR are ignored. If a later FRERR arrives, it replaces the
			// earlier one.
			if (FRERR.IsFRERR(sentence))
			{
				m_err = new FRERR(sentence);
			}
		}

		/// <summary>
		/// Indicates whether anonymous access can be used.
		/// </summary>
		public override bool PermitAnonymousAccess
		{
			get { return false; }
		}

		/// <summary>
		/// The error object, which displays whatever is found if the command fails.
		/// </summary>
		public FRERR FRERR
		{
			// Null means no error sentence has been received.
			get { return m_err; }
		}

		/// <summary>
		/// The namespace for the return type.
		/// </summary>
		public override string Namespace
		{
			// Must stay the same as the namespace GateCmdReader.GetIncomingRet searches, or
			// returns will not be found.
			get { return "WelmeRelRet"; }
		}
	}
}
