/*
 * Sends packets to a long-poll client as JSON, one write per packet, gzip-compressed when the
 * request accepts it. setup adds the response headers and picks the encoding; it runs at
 * construction and again on each DoRestart, so every new response context gets its own headers.
 * DoStart first sends an "open" ConnectionInfo carrying this connection's ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Privitix.Serialization;
using Ionic.Zlib;

namespace WelmeRel.Online.Net.Http.Push
{
	/// <summary>
	/// A long polling connection to receive messages on the server.
	/// </summary>
	public class LongPollConnection : HttpPushConnection
	{
		bool _useGZip = false;

		private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public LongPollConnection(HttpListenerContext context)
			: base(context)
		{
			setup();
		}

		void setup()
		{
			Context.Response.Headers.Add("Cache-Control: no-cache");
			Context.Response.Headers.Add("Connection: keep-alive");
			Context.Response.Headers.Add("Content-Type: application/json");

			string acceptEncoding = Context.Request.Headers["Accept-Encoding"];
			// The match ignores case and looks anywhere in the header, so both "GZIP" and
			// "deflate, gzip" enable compression.
			if (!String.IsNullOrEmpty(acceptEncoding) && acceptEncoding.IndexOf("gzip", StringComparison.InvariantCultureIgnoreCase) > -1) {
				Context.Response.Headers.Add("Content-Encoding: gzip");
				_useGZip = true;
			} else {
				Context.Response.Headers.Add("Content-Encoding: utf-8");
				_useGZip = false;
			}
		}

		protected override void DoRestart()
		{
			setup();
		}

		protected override void DoStart()
		{
			// The client's first packet reports the connection as "open" with its ID, which the
			// client can send back as "cid".
			this.PacketToClient(new Packet(0).Add(new Message.ConnectionInfo("open", ID), new List<int>(), "sys"));
		}

		#region send stuff
		protected override void PacketToClient(Packet packet)
		{
			Send(packet);
		}
		
		protected void Send(object data) {

			byte[] buf = System.Text.Encoding.UTF8.GetBytes(Privitix.Serialization.Json.ToJson(data));

			if (_useGZip)
			{
				buf = GZip(buf);
			}

			// The body is serialized, optionally compressed and then handed over in a single call.
			AtomicWriteAndClose(buf);
		}
		
		static private byte[] GZip(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// The GZipStream is disposed before ToArray so the gzip trailer is flushed into
				// the memory stream.
				using (GZipStream gzstream = new GZipStream(ms, CompressionMode.Compress))
				{
					gzstream.Write(data, 0, data.Length);
				}

				return ms.ToArray();
			}
		}
		#endregion
		protected override bool IsStream
		{
			get
			{
				return false;
			}
		}

		protected override int MaxFillTime
		{
			get
			{
				return 500;
			}
		}

		protected override int MinFillSize
		{
			get
			{
				return 100;
			}
		}

		protected override int MaxFillSize
		{
			get
			{
				return 1000;
			}
		}
	}
}
