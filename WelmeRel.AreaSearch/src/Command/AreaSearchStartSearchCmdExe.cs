using System.Collections.Generic;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using WelmeRel.AreaSearch.Security;

namespace WelmeRel.AreaSearch.Command
{
	/// <summary>
	/// When receiving the command <i>_AreaSearchStartSearch</i> with an optional payload of sentences
	/// to perform a geofence/route search, this command checks that the user is authorized
	/// to use this function, cancels the user's pending searches and sends an
	/// asynchronous command built from the received sentences to the command device,
	/// so that when it's processed the area search is performed.
	/// </summary>
	[Loadable(Installable = true, Description = "_AreaSearchStartSearch")]
	public class AreaSearchStartSearchCmdExe : IncomingCmd
	{
		/// <summary>
		/// Sentences arrive one by one through DoProcessSentence and are only used in Commit, so
		/// this list must stay in arrival order and hold everything received before Commit runs.
		/// </summary>
		List<Privitix.Nmea.Sentence> m_sentences = new List<Sentence>();

		/// <summary>
		/// The name of the command.
		/// </summary>
		public override string Name { get { return "_AreaSearchStartSearch"; } }
		/// <summary>
		/// The GroupName of the command 
		/// </summary>
		public override string Namespace { get { return "WelmeRel"; } }

		/// <summary>
		/// Initializes command execution.
		/// </summary>
		public override void Begin()
		{
		}
		/// <summary>
		/// For base class execution.
		/// </summary>
		/// <param name="sentence"></param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			// Nothing is acted on here, which keeps the per-sentence step free of side effects
			// until authorization has passed in Commit.
			m_sentences.Add(sentence); // Store for processing in Commit()
		}

		/// <summary>
		/// Cancel and clean up.
		/// </summary>
		public override void Rollback()
		{
		}

		/// <summary>
		/// Executes the AreaSearch query if the user is authorized.
		/// This is an asynchronous command that will do another WelmeRel login later on when the 
		/// AreaSearch query is created. All that the sync. part (the Commit() call) does is the
		/// authorization test and then this asynchronous command is issued.
		/// The alternative is to create the (potentially?) large number of GET_POS commands in the
		/// Commit() call which is not what a Commit is intended for anyway.
		/// </summary>
		/// <exception cref="Privitix.Directory.Security.AuthorizationException">Thrown if user is not authorized.</exception>
		public override void Commit()
		{
			// Authorization check.
			WelmeRel.AreaSearch.Security.AreaSearchAuthorize.CheckAreaSearchPrivilege();

			// Cancel any pending (or executing) user search queries
			AreaSearchCanceller.CancelUserAppSearches();

			// Load the special command user and its command device
			GateUser cmduser = new GateUser();
			// The async command is routed to a fixed device owned by the command user, so both
			// must exist under these names or the load fails before any command is sent.
			cmduser.LoadByUsername(User.CMD_USERNAME);
			Device cmddevice = new Device();
			cmddevice.LoadByNameAndOwner("_CMDDEVICE", cmduser);

			// Login as the calling user
			GateUser user = new GateUser();
			// The user is reloaded from the session username so the direct client connects with
			// the caller's identity rather than the command user's.
			user.LoadByUsername(Session.CurrentSession.User.Username);

			// Create an async command
			WelmeRelClientDirect welmeRelClientDirect = new WelmeRelClientDirect();
			welmeRelClientDirect.Connect(user);
			// The route targets the command device by its id and carries the caller's application
			// id, which is how the queued command stays tied to the application that asked for it.
			ROUTE cmdroute = new ROUTE("device", cmddevice.ID.ToString(), "tcp", Session.CurrentSession.ApplicationID);
			AreaSearchStartSearchAsyncCmdBuilder cmdAreaSearch = new AreaSearchStartSearchAsyncCmdBuilder(cmdroute, m_sentences);
			GenericCmd resultCmd = welmeRelClientDirect.CmdToServer(cmdAreaSearch);
			// The client is only disconnected on the normal path; an exception from CmdToServer
			// leaves the connection open.
			welmeRelClientDirect.Disconnect();

			// The base Commit runs last, after the authorization check, the cancellation of
			// earlier searches and the sending of the new command.
			base.Commit();
		}
	}
}
