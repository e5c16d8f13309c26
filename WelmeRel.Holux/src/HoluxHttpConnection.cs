using System;
using System.Net;
using System.Text;
using WelmeRel.Online.Net.Http;
using WelmeRel.Online.Net;
using NLog;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Represents a connected Holux tracker.
	/// </summary>
	public class HoluxHttpConnection : HttpNmeaConnection
	{
		/// <summary>
		/// Create a new Holux connection.
		/// </summary>
		/// <param name="context">The http context.</param>
		public HoluxHttpConnection(HttpListenerContext context)
			: base(context)
		{
			
		}
		
		/// <summary>
		/// Each request is handled once. The DATA query parameter holds the report, which is passed
		/// to the protocol as ASCII bytes in a single call.
		/// </summary>
		public override void Start()
		{			
			HttpListenerContext context = this.Context;
			
			string strData = context.Request.QueryString.Get("DATA");
			
			base.DeviceToProtocol(Encoding.ASCII.GetBytes(strData));				
		}
		
		/// <summary>
		/// Create the Holux Protocol.
		/// </summary>
		/// <returns>An <see cref="HoluxProtocol"/> object.</returns>
		protected override Protocol CreateProtocol()
		{
			// Each connection gets its own protocol, so parser state is never shared between
			// requests.
			return new HoluxProtocol(this);
		}		

		protected override void DoProtocolToDevice(byte[] arrData)
		{			
			throw new NotImplementedException("The method or operation is not implemented.");
		}
	}
}
