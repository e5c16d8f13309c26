using Privitix.Web;
using Privitix.Web.Services;	
using System.Web;

namespace WelmeRel.IconLibrary.Service.json {
	/// <summary>
	/// Interface to be used by IconLibraryJsonService to perform operations
	/// </summary>
	public class JsonIconLibraryFacade : IconLibraryFacade {
	
		/// <summary>
		/// Get the session ID
		/// </summary>
		protected override int GetSessionID {
			// The cookie is read from the current request on every access, so the id always
			// follows the current HttpContext.
			get {
				// The session ID is read from the session cookie of the current request.
				return SessionCookie.Get( HttpContext.Current ).SessionID;
			}
		}
		
	}
}
