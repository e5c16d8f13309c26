using Privitix.Json.Rpc;
using System.Web;
using NLog;
using WelmeRel.Notes.Directory;
using Jayrock.JsonRpc;
using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Notes.Web.Service.json
{
	public class JsonNotesFacade : NotesFacade
	{
		/// <summary>
		/// Returns the session id for the current session
		/// </summary>
		protected override int GetSessionID
		{
			get
			{
				return SessionCookie.Get(HttpContext.Current).SessionID;
			}
		}
	}
}
