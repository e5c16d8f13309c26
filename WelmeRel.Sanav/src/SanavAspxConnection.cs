/*
 * Binds an ASP.NET request and response pair to the device pipeline, supplying a SanavAspxProtocol
 * bound to this connection.
 */
using System.Web;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Net.Aspx;
using WelmeRel.Online.Net;

namespace WelmeRel.Sanav
{
    public class SanavAspxConnection : AspxConnection
    {
        public SanavAspxConnection(HttpRequest request, HttpResponse response)
            : base(request, response)
        { }

        protected override Protocol CreateProtocol()
        {
            return new SanavAspxProtocol(this);
        }
    }
}
