using System;
using System.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Net.Http
{
    /// <summary>
    /// A connection bound to one HttpListenerContext. Pooled subclasses rebind it to each new
    /// request through RestartPooledConnection.
    /// </summary>
    abstract public class HttpNmeaConnection : NmeaConnection
    {
        HttpListenerContext m_httpContext = null;
        string m_strClientAddress = null;

        public HttpNmeaConnection(HttpListenerContext context)
        {
            m_SetUp(context);
        }

        /// <summary>
        /// The client address is taken again on every setup, so after a pooled restart it is the
        /// latest request's endpoint.
        /// </summary>
        void m_SetUp(HttpListenerContext context)
        {
            m_httpContext = context;
            m_strClientAddress = m_httpContext.Request.RemoteEndPoint.ToString();
        }

        /// <summary>
        /// Restart a connection that has been pooled.
        /// </summary>
        public virtual void RestartPooledConnection(HttpListenerContext context)
        {
            m_SetUp(context);
        }

        /// <summary>
        /// True to put connection in pool instead of closing.
        /// </summary>
        public virtual bool PoolConnection
        {
            get { return false; }
        }

        /// <summary>
        /// [Get Only] Get http context.
        /// </summary>
        protected HttpListenerContext Context
        {
            get { return m_httpContext; }
        }

        /// <summary>
        /// [Get Only] String representation of the client endpoint
        /// </summary>
        public override string ClientAddress
        {
            get { return m_strClientAddress; }
        }

        /// <summary>
        /// [Get Only] Connection type.
        /// </summary>
        public override string Transport
        {
            get { return "http"; }
        }

        /// <summary>
        /// Closing the response ends the HTTP exchange; only the most recently bound context is
        /// closed.
        /// </summary>
        protected override void DoDispose()
        {
            base.DoDispose();
            if (null != Context)
            {
                Context.Response.Close();
            }
        }

        /// <summary>
        /// Connection-initiated writes are refused here; subclasses that write responses must
        /// override.
        /// </summary>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            throw new NotImplementedException("HttpNmeaConnection.DoProtocolToDevice() The method or operation is not implemented.");
        }
    }
}
