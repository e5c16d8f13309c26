/*
 * Supplies the dispatch facade with the session ID read from the current HTTP request's session
 * cookie on every access.
 */
using Privitix.Json.Rpc;
using System.Web;
using Jayrock.Json;
using Jayrock.JsonRpc;

using Privitix.Serialization;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Web;

using Privitix.Web.Services;

namespace WelmeRel.Dispatch.Web.Service.json
{
	public class JsonDispatchFacade : DispatchFacade
	{
		protected override int GetSessionID
		{
			get
			{
                return SessionCookie.Get(HttpContext.Current).SessionID;
			}
		}
	}
}
