/*
 * Exposes the notes operations as JSON-RPC methods, each passing its arguments straight to one
 * lazily created JsonNotesFacade, which finds the session from the current HTTP request's cookie
 * and checks privileges before reading or changing data. The read methods are marked idempotent
 * and wrap their results in a SerializationWrapper under the key "notes", "users" or "categories".
 */
using Privitix.Json.Rpc;
using System;
using System.Web;
using Jayrock.JsonRpc;
using Privitix.Reflection;
using NLog;
using WelmeRel.Notes.Directory;
using Privitix.Serialization;

namespace WelmeRel.Notes.Web.Service.json
{
	[Loadable(Description = "Notes Service")]
	public class Notes : PluginableJsonServiceBase
	{
		/// <summary>
		/// Stays null until the Facade property first runs, then one facade serves every later call
		/// on this instance.
		/// </summary>
		private NotesFacade m_facade = null;

		// Used internally and exposed in the Javascript module
		public override string Namespace
		{
			get
			{
				return "Notes";
			}
		}

		// Used internally and exposed in the Javascript module
		public override string Url
		{
			get
			{
				return "Services/Notes.ashx";
			}
		}

		private NotesFacade Facade
		{
			get
			{
				if (m_facade == null)
				{
					m_facade = new JsonNotesFacade();
				}
				return m_facade;
			}
		}

		/// <summary>
		/// A note whose AppID is zero or less takes appId; any other AppID that differs from appId
		/// makes the facade throw a NoteException.
		/// </summary>
		[JsonRpcMethod]
		public void CreateNote(int appId, Note note)
		{
			Facade.CreateNote(appId, note);
		}

		[JsonRpcMethod]
		public void AddNoteText(int appId, NoteText text)
		{
			Facade.AddNoteText(appId, text);
		}

		[JsonRpcMethod]
		public void MarkAsRead(int appId, NoteUser user)
		{
			Facade.MarkAsRead(appId, user);
		}

		/// <summary>
		/// Passing true for bArchive sets the note user's open flag to false, and the reverse; the
		/// user must be the logged-in user.
		/// </summary>
		[JsonRpcMethod]
		public void ArchiveNote(int appId, NoteUser user, bool bArchive)
		{
			Facade.ArchiveNote(appId, user, bArchive);
		}

		/// <summary>
		/// Needs the DeleteNotes privilege, and for a user-type note also user-level access to the
		/// note's ObjectID.
		/// </summary>
		[JsonRpcMethod]
		public void DeleteNote(int appId, int iNoteID)
		{
			Facade.DeleteNote(appId, iNoteID);
		}

		/// <summary>
		/// Recipients already on the note whom the caller cannot see are added to the supplied
		/// array before saving, so the caller cannot drop them.
		/// </summary>
		[JsonRpcMethod]
		public void ModifyNoteRecipients(int appId, int iNoteID, NoteUser[] lstNoteUsers)
		{
			Facade.ModifyNoteRecipients(appId, iNoteID, lstNoteUsers);
		}

		[JsonRpcMethod]
		public void ModifyNoteCategories(int appId, int iNoteID, NoteCategory[] lstNoteCategogies)
		{
			Facade.ModifyNoteCategories(appId, iNoteID, lstNoteCategogies);
		}

		[JsonRpcMethod]
		public void PinNote(int appId, NoteUser noteUser, bool bPin)
		{
			Facade.PinNote(appId, noteUser, bPin);
		}

		/// <summary>
		/// The privilege checks and the query run during this call, but the filter that drops
		/// user-type notes the caller cannot access runs only when the returned sequence is
		/// enumerated.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNotesByObjectIDAndType(int appId, int iObjectID, NoteType noteType, int iStartIndex, int iCount)
		{			
			return new SerializationWrapper(Facade.GetNotesByObjectIDAndType(appId, iObjectID, noteType, iStartIndex, iCount), "notes");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNotesForUser(int appId, bool bIncludeClosed, int iStartIndex, int iCount)
		{
			return new SerializationWrapper(Facade.GetNotesForUser(appId, bIncludeClosed, iStartIndex, iCount), "notes");
		}

		/// <summary>
		/// Lists the users of the application whom the caller can see and who hold the ReadNotes
		/// privilege, each as a new NoteUser with ID 0.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNoteUsers(int appId)
		{
			return new SerializationWrapper(Facade.GetNoteUsers(appId), "users");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetUpdatedNotesForUser(int appId, DateTime dtSince, bool bIncludeClosed)
		{
			return new SerializationWrapper(Facade.GetUpdatedNotesForUser(appId, dtSince, bIncludeClosed), "notes");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetUpdatedNotesForObject(int appId, int iObjectID, NoteType noteType, DateTime dtSince, bool bIncludeClosed)
		{
			return new SerializationWrapper(Facade.GetUpdatedNotesForObject(appId, iObjectID, noteType, dtSince), "notes");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNotesByUserAndSearchString(int appId, string strSearchString, DateTime dtMin, DateTime dtMax, bool bIncludeClosed)
		{
			return new SerializationWrapper(Facade.GetNotesByUserAndSearchString(appId, strSearchString, dtMin, dtMax, bIncludeClosed), "notes");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNotesByObjectAndSearchString(int appId, int iObjectID, NoteType noteType, string strSearchString, DateTime dtMin, DateTime dtMax)
		{
			return new SerializationWrapper(Facade.GetNotesByObjectAndSearchString(appId, iObjectID, noteType, strSearchString, dtMin, dtMax), "notes");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNotesByUserAndCategory(int appId, string strCategoryName, DateTime dtMin, DateTime dtMax, bool bIncludeClosed)
		{
			return new SerializationWrapper(Facade.GetNotesByUserAndCategory(appId, strCategoryName, dtMin, dtMax, bIncludeClosed), "notes");
		}
				
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNotesByObjectAndCategory(int appId, int iObjectID, NoteType noteType, string strCategoryName, DateTime dtMin, DateTime dtMax)
		{
			return new SerializationWrapper(Facade.GetNotesByObjectAndCategory(appId, iObjectID, noteType, strCategoryName, dtMin, dtMax), "notes");
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetNoteCategories(int appId)
		{
			return new SerializationWrapper(Facade.GetNoteCategories(appId), "categories");
		}

		/// <summary>
		/// A category ID above 0 updates an existing category, which must belong to appId;
		/// otherwise a new one is saved unless its name already exists in the application.
		/// </summary>
		[JsonRpcMethod]
		public void CreateEditNoteCategory(int appId, NoteCategory noteCategory)
		{
			Facade.CreateEditNoteCategory(appId, noteCategory);
		}

		/// <summary>
		/// Needs the DeleteCategory privilege, and the category's ID must be among appId's
		/// categories.
		/// </summary>
		[JsonRpcMethod]
		public void DeleteNoteCategory(int appId, NoteCategory noteCategory)
		{
			Facade.DeleteNoteCategory(appId, noteCategory);
		}
		
	}

}
