/*
 * Loadable, installable push listener that handles the longpoll path and gives each new client a
 * LongPollConnection built from the request's context.
 */
using System.Net;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Http.Push
{
	[Loadable(Description = "Http Longpoll push listener", Installable = true)]
	public class LongPollListener : HttpPushListener
	{
		protected override string HttpPath
		{
			get { return "longpoll"; }
		}

		protected override HttpPushConnection CreateConnection(HttpListenerContext context)
		{
			return new LongPollConnection(context);
		}

		public override string ToString()
		{
			return "LongPollListener";
		}
	}
}
