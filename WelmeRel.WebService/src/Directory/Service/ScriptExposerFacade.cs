using System.Linq;
using System.Web;
using Privitix.Localization;
using Privitix.Directory;
using WelmeRel.Directory.Service;
using WelmeRel.Directory.Service.ViewBags;
using Privitix.Web.Services;
using Privitix.Web;

namespace WelmeRel.Directory.Service
{
	/// <summary>
	/// Facade for the script exposer. Reads the session from the session cookie.
	/// </summary>
	public class ScriptExposerFacade : ServiceFacadeBase
	{
		#region Properties

		/// <summary>
		/// Taken from the current request's session cookie rather than from a parameter, so a
		/// request without that cookie has no session.
		/// </summary>
		override protected int GetSessionID
		{
			get 
			{ 
				return SessionCookie.Get(System.Web.HttpContext.Current).SessionID; 
			}
		}

		#endregion
	}
}
