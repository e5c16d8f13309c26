/*
 * Loadable, installable push listener that handles the sse path and gives each new client an
 * EventSourceConnection, built from the request's context.
 */
using System.Net;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Http.Push
{
	[Loadable(Description = "Http event source push listener", Installable = true)]
	public class EventSourceListener : HttpPushListener
	{
		protected override string HttpPath
		{
			get { return "sse"; }
		}

		protected override HttpPushConnection CreateConnection(HttpListenerContext context)
		{
			return new EventSourceConnection(context);
		}

		public override string ToString()
		{
			return "EventSourceListener";
		}
	}
}
