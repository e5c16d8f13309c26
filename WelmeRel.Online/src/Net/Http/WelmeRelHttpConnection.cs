/*
 * HTTP connection for the WelmeRel protocol in two forms, chosen per request by CreateProtocol.
 * One form reads an XML body and answers it in a single ProcessXML call. The other takes one
 * sentence from the cmd query parameter, feeds it to the protocol as device input, and writes
 * replies straight to the response stream. Query-string connections ask to be pooled and can be
 * matched to an IMEI string through Equals.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using WelmeRel.Online.Net.Tcp;
using NLog;

namespace WelmeRel.Online.Net.Http
{
    /// <summary>
    /// WelmeRel protocol over HTTP
    /// </summary>
    class WelmeRelHttpConnection : HttpNmeaConnection
    {
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Response stream cached by DoProtocolToDevice. Start clears it, so a pooled connection
        /// that is reused picks up the new request's stream.
        /// </summary>
        Stream m_streamRes = null;

        /// <summary>
        /// New instance
        /// </summary>
        /// <param name="context"></param>
        public WelmeRelHttpConnection(HttpListenerContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Process stream
        /// </summary>
        public override void Start()
        {            
            m_streamRes = null;
            if (Protocol is WelmeRelXmlProtocol)
            {
                Stream streamReq = Context.Request.InputStream;

                // DTDs are ignored and no resolver is set, so no external entities are fetched
                // while the request is read.
                XmlReader xmlReader = new XmlTextReader(streamReq) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                Stream streamRes = Context.Response.OutputStream;
                XmlWriter xmlWriter = new XmlTextWriter(streamRes, new UTF8Encoding());
                try
                {
                    ((WelmeRelXmlProtocol)Protocol).ProcessXML(xmlReader, xmlWriter);
                }
                catch (Exception)
                {
                    // A failure while processing the XML answers 400, and the exception then goes
                    // back to the listener.
                    Context.Response.StatusCode = 400;
                    throw;
                }
                finally
                {
                    // Closing the writer flushes the reply XML before the response itself is
                    // closed.
                    xmlWriter.Close();
                    xmlReader.Close();
                }
            }
            else if (Protocol is WelmeRelHttpProtocol)
            {
                string strCmd = Context.Request.QueryString["cmd"];
                // cmd is non-null here, because CreateProtocol picks this protocol only when the
                // parameter exists. The CRLF is sent separately to end the sentence.
                byte[] arrQuery = Encoding.ASCII.GetBytes(strCmd);
                DeviceToProtocol(arrQuery);
                DeviceToProtocol(new byte[] { 13, 10 });
            }
        }

        /// <summary>
        /// Create the protocol instance.
        /// </summary>
        /// <returns>The instance.</returns>
        protected override Protocol CreateProtocol()
        {
            string cmd = Context.Request.QueryString ["cmd"];
            if (null == cmd)
            {
                return new WelmeRelXmlProtocol(this);
            }
            else
            {
                    return new WelmeRelHttpProtocol(this);
            }
        }

        /// <summary>
        /// Must be overriden when connection supports just pushing data
        /// </summary>
        /// <param name="arrData"></param>
        protected override void DoProtocolToDevice(byte[] arrData)
        {
            if (Protocol is WelmeRelXmlProtocol)
            {
                //don't know how to do connection initiated push over xml.
                throw new NotImplementedException("WelmeRelHttpConnection.DoProtocolToDevice() The method or operation is not implemented.");
            }

            if (m_streamRes == null)
            {
                m_streamRes = Context.Response.OutputStream;
            }

            m_streamRes.Write(arrData, 0, arrData.Length);
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool boReturn = false;
            // A string matches when it equals the device IMEI ignoring case; any other argument
            // uses the base comparison.
            if ((obj != null) && (typeof(String) == obj.GetType()) && (Device != null) && (Device.IMEI != null))
            {
                boReturn = (String.Compare(obj.ToString(), Device.IMEI.ToString(), true, System.Globalization.CultureInfo.InvariantCulture) == 0);
            }
            else
            {
                boReturn = base.Equals(obj);
            }

            return boReturn;
        }

        /// <summary>
        /// True to pool connection
        /// </summary>
        public override bool PoolConnection
        {
            // Only query-string connections are pooled; XML connections are disposed after their
            // request.
            get { return Protocol is WelmeRelHttpProtocol; }
        }
    }
}
