/*
 * Pairs the HTTP connection with WelmeRelAspxProtocol, which satisfies the AspxProtocol cast in
 * Start.
 */
using System.Web;

namespace WelmeRel.Online.Net.Aspx
{
	public class WelmeRelAspxConnection : AspxConnection
	{
		public WelmeRelAspxConnection(HttpRequest request, HttpResponse response) : base(request, response)
		{
		}

        protected override Protocol CreateProtocol()
		{
			return new WelmeRelAspxProtocol(this);
		}
    }
}
