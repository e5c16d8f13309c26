/*
 * Logs each request's raw URL. Only when the query string is non-empty does it pass the request
 * and response to a SanavAspxConnection, start it and dispose it.
 */
using System;
using WelmeRel.Sanav;
namespace WelmeRel.ServerPortal.WebUI
{
    using NLog;

	public partial class SaNav : System.Web.UI.Page
	{
		private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		protected void Page_Load(object sender, System.EventArgs e)
		{
			m_logger.Info("Request RawUrl = {0}", Request.RawUrl);

			if(Request.QueryString.Count > 0)
			{		
				SanavAspxConnection aspxSanavConnection = new SanavAspxConnection(this.Request, this.Response);
				aspxSanavConnection.Start();

				aspxSanavConnection.Dispose();
			}
		}
	}
}
