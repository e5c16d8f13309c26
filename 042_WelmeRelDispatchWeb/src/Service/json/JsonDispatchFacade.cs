using System.Web;
using Jayrock.Json;
using Jayrock.JsonRpc;

using Privitix.Serialization;
using Privitix.Json;
using Privitix.Attributes;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Web;

using Privitix.Json.Rpc;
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
