using System;
using System.Net;

using Privitix.Reflection;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Nmea.Command;

using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Http;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Class that listens for HTTP Sanav connections.
    /// </summary>
    [Loadable(Installable=true, Description="Sanav Protocol over HTTP")]
    public class SanavHttpListener : HttpNmeaListener
    {
        protected override HttpNmeaConnection CreateHttpConnection(HttpListenerContext context)
        {
            return new SanavHttpConnection(context);
        }

        /// <summary>
        /// Path used when loading listener. Eg, /Sanav/
        /// </summary>
        protected override string HttpPath
        {
            get
            {
                return "Sanav";
            }
        }

        /// <summary>
        /// Intended to be used in GUIs. String that identifies the listener.
        /// </summary>
        public override string ProtocolID
        {
            get
            {
                return "Sanav";
            }
        }

        /// <summary>
        /// Install default port and enable by default
        /// </summary>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // 8008 keeps the default 8080 free. Install is called after the values are set so that
            // these settings are the ones installed.
            base.ServerPort = 8008; // Because the default (8080) might already be occupied
            base.Enabled = true;
            base.Install(typeInfo);
        }
    }
}
