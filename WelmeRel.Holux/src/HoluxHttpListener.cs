/*
 * Installable listener that accepts the protocol over HTTP under the path "Holux" and wraps each
 * incoming request context in a HoluxHttpConnection.
 */
using System.Net;
using Privitix.Reflection;
using WelmeRel.Online.Net.Http;
using Privitix.Directory;

namespace WelmeRel.Holux
{
	[LoadableAttribute(Description="Holux Protocol over HTTP", Installable = true)]
	public class HoluxHttpListener : HttpNmeaListener
	{	
		#region Overrides		

		protected override HttpNmeaConnection CreateHttpConnection(HttpListenerContext context)
		{
			return new HoluxHttpConnection(context);
		}

		protected override string HttpPath
		{
			get { return "Holux"; }
		}	
		#endregion
		
		public override string ProtocolID
		{
			get
			{
				return "Holux";
			}
		}
		
		/// <summary>
		/// Port 8008 and Enabled are set before base.Install runs, so the base sees these defaults.
		/// </summary>
		public override void Install(Privitix.Reflection.LoadableType typeInfo)
		{
			ServerPort = 8008;
			Enabled = true;
			base.Install(typeInfo);
		}
	}
}
