/*
 * Logs each incoming URL. Only when the query string has parameters does it run a
 * WelmeRelAspxConnection over this request and response, disposing it after Start returns.
 */
using System;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Aspx ;
using System.Xml.XPath;
using NLog;

namespace WelmeRel.ServerPortal.WebUI
{
	public partial class WelmeRelASPXListener : System.Web.UI.Page
	{
		private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		protected void Page_Load(object sender, System.EventArgs e)
		{
            m_logger.Debug("Incomming request = {0}", Request.RawUrl);
			if(Request.QueryString.Count > 0)
			{	
				WelmeRelAspxConnection aspConnection = new WelmeRelAspxConnection(this.Request, this.Response);
				aspConnection.Start();
				aspConnection.Dispose();
			}
		}
	}
}
