/*
 * Base master page that logs unhandled page errors and lazily supplies the application context.
 * When the content page derives from PageBase it reuses that page's context, and otherwise it
 * creates one.
 */
namespace Privitix.Web.UI
{
	using System;
	using System.Linq;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using NLog;
	using Privitix.Directory;
	using Privitix.Directory.Security;
	using Privitix.Web.Application;

	public class MasterPageBase : System.Web.UI.MasterPage, IPageBase
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		protected virtual void Page_Error( object sender, EventArgs args )
		{
			// This is the place to intercept any unhandled exceptions from the web site pages
			Exception exUnhandled = Server.GetLastError();

			m_nlog.ErrorException( exUnhandled.GetType().FullName, exUnhandled );
			m_nlog.Error( "Unhandled Page_Level error. Message {0}", exUnhandled.Message );

			// Clearing the error stops ASP.NET from handling it further once it has been logged.
			Context.ClearError();
		}

		public virtual Boolean OnSessionException( Exception ex )
		{
			m_nlog.WarnException( ex.GetType().FullName, ex );
			// Returning false tells PageBase.OnSessionException that the exception was not
			// handled, so PageBase.WebContext rethrows it.
			return false;
		}

		private ApplicationContext m_Context;

		public virtual ApplicationContext WebContext
		{
			get
			{
				try {
					if( this.m_Context == null ) {
						if( Page is PageBase )
							this.m_Context = ( Page as PageBase ).WebContext;
						else
							this.m_Context = WebApplicationContext.Create();
					}
				} catch( SessionExpiredException e ) {
					// Session exceptions are logged and swallowed here, so the getter returns null
					// and the next call tries again.
					OnSessionException( e );
				} catch( SessionDoesNotExistException e ) {
					OnSessionException( e );
				}
				return this.m_Context;
			}
		}
	}
}
