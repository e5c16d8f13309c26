/*
 * Adapts one HTTP request into the byte stream handled by SanavProtocol. Start unescapes the URL
 * query and pushes it through DeviceToProtocol to the protocol that CreateProtocol supplies.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

using Privitix.Nmea;
using Privitix.Nmea.Command;

using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Http;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Class that handles Sanav HTTP connections.
    /// </summary>
    public class SanavHttpConnection : HttpNmeaConnection
    {
        public SanavHttpConnection(HttpListenerContext context)
            : base(context)
        { }

 
        public override void Start()
        {
            HttpListenerContext context = base.Context;

            string strPath = Uri.UnescapeDataString(context.Request.Url.Query);
            // Encoding.ASCII turns any non-ASCII character into '?'.
            base.DeviceToProtocol(Encoding.ASCII.GetBytes(strPath));

        }

        protected override Protocol CreateProtocol()
        {
            return new SanavProtocol(this);
        }

    }
}
