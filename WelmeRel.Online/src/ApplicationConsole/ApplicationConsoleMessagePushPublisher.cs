/*
 * Publishes application console messages to push subscribers under the "ApplicationConsole"
 * namespace and the "Message" name. ScriptRoundTrip gets it from MessagePublisherRepository rather
 * than constructing it.
 */
using System.Threading;
using Privitix.Reflection;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.ApplicationConsole
{
	[Loadable(Description = "Application Console Message Push Publisher")]
	public class ApplicationConsoleMessagePushPublisher : MessagePublisher
	{
		public override string Name
		{
			get { return "Message"; }
		}

		public override string Namespace
		{
			get { return "ApplicationConsole"; }
		}

		protected ApplicationConsoleMessagePushPublisher()
		{
		}

		public void PushApplicationConsoleMessage(ApplicationConsolePushMessage applicationConsolePushMessage)
		{
			// Each call sends a one-message batch tagged with the calling thread's managed ID.
			TriggerMessageAvailable(Thread.CurrentThread.ManagedThreadId, new IPushMessage[] {applicationConsolePushMessage});
		}
	}
}
