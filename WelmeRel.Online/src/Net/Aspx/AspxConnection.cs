/*
 * Adapts one HTTP request and response to the NmeaConnection model. Start passes the request to
 * the protocol. Anything the protocol sends back to the device is written to the HTTP response as
 * UTF-8 text. Login and SendCommand both go through one command client, which is built on first
 * use from the configured service address and NMEA port. DoDispose disconnects that client only if
 * it was ever built. Login throws when the configuration reports no NMEA service.
 */
using System;
using System.Web;

namespace WelmeRel.Online.Net.Aspx
{
	public abstract class AspxConnection : NmeaConnection
	{
        /// <summary>
        /// The client is built on first access, so a request that never logs in or sends a command
        /// opens no client connection.
        /// </summary>
        private WelmeRel.Client.WelmeRelClientCmd m_WelmeRelClient {
            get
            {
                if (m_ggClient == null)
                {
                    m_ggClient = new WelmeRel.Client.WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.NmeaPort());
                }
                return m_ggClient;
            }
        }

        private WelmeRel.Client.WelmeRelClientCmd m_ggClient = null;

        /// <summary>
        /// Read once when the instance is created. Login checks it before it touches the client
        /// property.
        /// </summary>
        private bool m_bHasNmeaService = WelmeRel.Online.Configuration.ServerCapabilities.HasNmeaService();

        #region member variables
		private HttpRequest m_request = null;
		private HttpResponse m_response = null;
        #endregion

		public AspxConnection(HttpRequest request, HttpResponse response)
		{
			this.m_request = request;
			this.m_response = response;
		}

		/// <summary>
		/// Protocol must be an AspxProtocol, or this cast throws InvalidCastException.
		/// </summary>
		public override void Start()
		{
			((AspxProtocol)this.Protocol).TranslateFromDevice(this.m_request);
		}

		public override void Login(string strDomain, string strUsername, string strPassword)
		{
            if (m_bHasNmeaService)
            {
                m_WelmeRelClient.Connect(strDomain, strUsername, strPassword);
            }
            else
                throw new InvalidOperationException("ServiceAddress and NmeaPort not set in Web.Config");			
		}

		public virtual Privitix.Nmea.Command.GenericCmd SendCommand(Privitix.Nmea.FRCMD cmd)
		{
            return m_WelmeRelClient.CmdToServer(cmd);
		}

		public override string ClientAddress
		{
			get
			{
				return m_request.ServerVariables["REMOTE_ADDR"];
			}
		}

		/// <summary>
		/// Null data writes nothing. Other data is decoded as UTF-8 and written as text.
		/// </summary>
		protected override void DoProtocolToDevice(byte[] arrData)
		{
			if(null != arrData)
			{
				string str=System.Text.Encoding.UTF8.GetString(arrData);
				m_response.Write(str);
			}
		}

		protected override void DoDispose()
		{
            // This checks the backing field rather than the property, so disposing never builds a
            // client just to disconnect it.
            if (m_ggClient != null)
            {
                m_WelmeRelClient.Disconnect();
            }
		}

		public override string Transport
		{
			get{return "http";}
		}
	}//AspxConnection
}
