/*
 * Takes the session ID from the current ASP.NET request's cookie; with no cookie it is 0.
 */
using Privitix.Directory;
using System.Web;

namespace Privitix.Web.Services.Json
{
	public abstract class JsonServiceFacadeBase : ServiceFacadeBase
	{
		public JsonServiceFacadeBase()
		{
		}

		protected override int GetSessionID
		{
			get { return SessionCookie.Get(HttpContext.Current).SessionID; }
		}
	}
}
