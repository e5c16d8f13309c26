using Privitix.Nmea;
using WelmeRel.Online.Net;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// A simple ping implementation that doesn't do anything.
	/// </summary>
	[LoadableAttribute(Installable = true, Description = "A simple ping implementation without any action.")]
	public class PingCmd : IncomingCmd
	{
		/// <summary>
		/// Ping only logs the connection it came from; nothing is sent back from this class.
		/// </summary>
		public override void Begin()
		{
			m_nlog.Info("_Ping from {0}", NmeaConnection);
		}

		/// <summary>
		/// Empty. No core-function is made.
		/// </summary>
		protected override void DoProcessSentence(Sentence sentence)
		{
		}

		public override void Rollback()
		{

		}

		public override void Commit()
		{
			// Work is left to the base commit, since DoProcessSentence and Rollback do nothing.
			base.Commit();
		}

		public override string Name
		{
			// Must match the name stored in the command definitions, or GetIncomingCmd will not
			// find this class.
			get { return "_Ping"; }
		}

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}
	}
}
