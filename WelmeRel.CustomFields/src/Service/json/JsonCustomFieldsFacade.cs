/*
 * Binds the abstract custom-fields facade to web requests by taking the session ID from the
 * session cookie of the current HTTP context.
 */
using Privitix.Json.Rpc;
using WelmeRel.CustomFields.Service;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Web;
using Privitix.Serialization;

using Privitix.Directory;
using Privitix.Web.Services;
using Privitix.Directory.Security;
using WelmeRel.Online.Directory;

namespace WelmeRel.CustomFields.Service.json
{
	public class JsonCustomFieldsFacade : CustomFieldsFacade
	{
		protected override int GetSessionID
		{
			get
			{
				return SessionCookie.Get(System.Web.HttpContext.Current).SessionID;
			}
		}
	}
}
