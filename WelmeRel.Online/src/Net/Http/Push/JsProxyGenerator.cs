/*
 * Builds the client push script in one StringBuilder, using the request's scheme, host and port
 * plus one block per publisher from MessagePublisherRepository, and writes it to the stream as
 * UTF-8.
 */
using System;
using System.Text;
using System.IO;

namespace WelmeRel.Online.Net.Http.Push
{


	public class JsProxyGenerator
	{

		/// <summary>
		/// Writes a script that builds the WelmeRel.Server.Push namespace, the transport URLs, and
		/// one subscribe/subscribeId/unsubscribe object per publisher.
		/// </summary>
		public static void GenerateProxy(Stream stream, Uri uri)
		{
			string authority = uri.GetLeftPart(UriPartial.Authority);
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("(function() {");
			sb.AppendLine("\tif (typeof(WelmeRel) == 'undefined') WelmeRel = {};");
			sb.AppendLine("\tWelmeRel.Server = WelmeRel.Server || {};");
			sb.AppendLine("\tWelmeRel.Server.Push = WelmeRel.Server.Push || {};");

			sb.AppendLine("\tWelmeRel.Server.Push.__URL = '" + authority + "';");
			sb.AppendLine("\tWelmeRel.Server.Push.__URL_EVENTSOURCE = '" + GenericHttpListenerBase.BASE_LISTENING_PREFIX + "sse';");
			sb.AppendLine("\tWelmeRel.Server.Push.__URL_LONGPOLL = '" + GenericHttpListenerBase.BASE_LISTENING_PREFIX + "longpoll';");

			foreach (MessagePublisher publisher in MessagePublisherRepository.GetAll())
			{
				sb.AppendLine("\tWelmeRel.Server.Push.<<NAMESPACE>> = WelmeRel.Server.Push.<<NAMESPACE>> || {}");
				sb.AppendLine("\tWelmeRel.Server.Push.<<NAMESPACE>>.<<TARGET>> = {");
				sb.AppendLine("\t\tsubscribe: function(callback) {");
				sb.AppendLine("\t\t\treturn WelmeRel.Server.Push._subscribe('<<NAMESPACE>>_<<TARGET>>', callback);");
				sb.AppendLine("\t\t},");
				sb.AppendLine("\t\tsubscribeId: function(id, callback) {");
				sb.AppendLine("\t\t\treturn WelmeRel.Server.Push._subscribe('<<NAMESPACE>>_<<TARGET>>', callback, id);");
				sb.AppendLine("\t\t},");
				sb.AppendLine("\t\tunsubscribe: function(handle) {");
				sb.AppendLine("\t\t\tWelmeRel.Server.Push._unsubscribe('<<NAMESPACE>>_<<TARGET>>', handle);");
				sb.AppendLine("\t\t}");
				sb.AppendLine("\t};");

				// The placeholders are replaced right after each block is appended, so only that
				// block still holds them. For example, namespace "Chat" and name "Room" give
				// WelmeRel.Server.Push.Chat.Room and the key 'Chat_Room', which matches the
				// publisher's FullName.
				sb = sb.Replace("<<NAMESPACE>>", publisher.Namespace);
				sb = sb.Replace("<<TARGET>>", publisher.Name);
			}

			sb.AppendLine("})();");

			// The stream is written but neither flushed nor closed here; the caller owns it.
			byte[] buf = Encoding.UTF8.GetBytes(sb.ToString());

			stream.Write(buf, 0, buf.Length);
		}
	}
}
