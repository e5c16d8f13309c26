/*
 * Base for service facades. GetSession authenticates the caller for an application, records
 * activity for requests that arrived with a referrer, and returns the current session. It works
 * under both ASP.NET's HttpContext and the listener-based RpcHttpContext, checking ASP.NET first.
 */
using System;
using Privitix.Directory;
using System.Web;
using Privitix.Directory.Activity;

namespace Privitix.Web.Services
{
	public abstract class ServiceFacadeBase : IServiceFacade
	{
		protected abstract int GetSessionID { get; }

		public virtual Session GetSession(int iApplicationID)
		{
			//authenticate
			this.DoAuthenticate(iApplicationID);
			// With neither context present, HasReferrer returns true, so activity is recorded in
			// that case too.
			if (HasReferrer())
			{
				bool iMobile = IsMobile();
				// A referrer path containing "/m/" counts as mobile. Otherwise a type name
				// containing lower-case ".soap." counts as SOAP, and anything else as desktop.
				new ActivityManager().Register(iMobile ? InterfaceType.Mobile : GetType().FullName.Contains(".soap.") ? InterfaceType.Soap : InterfaceType.Desktop, ActivityOptions.None);
			}

			return Session.CurrentSession;
		}
		protected virtual void DoAuthenticate(int iApplicationID)
		{
			// The remote address is empty when neither context is available.
			new AuthenticationManager().Authenticate(GetSessionID, GetRemoteAddress(), iApplicationID);
		}

		private string GetRemoteAddress()
		{
			string strRemoteAddr = string.Empty;
			if (HttpContext.Current != null)
				strRemoteAddr = HttpContext.Current.Request.UserHostAddress;
			else if (RpcHttpContext.Current != null)
			{
				if (RpcHttpContext.Current.Request.RemoteEndPoint != null &&
					RpcHttpContext.Current.Request.RemoteEndPoint.Address != null)
					strRemoteAddr = RpcHttpContext.Current.Request.RemoteEndPoint.Address.ToString();
			}

			return strRemoteAddr;

		}
		private bool HasReferrer()
		{
			if (HttpContext.Current != null && HttpContext.Current.Request.UrlReferrer == null)
				return false;
			else if (RpcHttpContext.Current != null && RpcHttpContext.Current.Request.UrlReferrer == null)
				return false;
			return true;
		}

		private bool IsMobile()
		{
			string strUrlReferrer = string.Empty;
			if (HttpContext.Current != null
				&& HttpContext.Current.Request != null
				&& HttpContext.Current.Request.UrlReferrer != null
				&& HttpContext.Current.Request.UrlReferrer.AbsolutePath != null)
			{
				strUrlReferrer = HttpContext.Current.Request.UrlReferrer.AbsolutePath;
			}
			else if (RpcHttpContext.Current != null
				&& RpcHttpContext.Current.Request != null
				&& RpcHttpContext.Current.Request.UrlReferrer != null
				&& RpcHttpContext.Current.Request.UrlReferrer.AbsolutePath != null)
			{
				strUrlReferrer = RpcHttpContext.Current.Request.UrlReferrer.AbsolutePath;
			}
			return strUrlReferrer.Contains("/m/");
		}

	}

}
