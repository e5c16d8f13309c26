using System;
using System.Collections.Generic;
using NLog;
using WelmeRel.Notes.Directory;
using Privitix.Directory;
using Privitix.Directory.Security;
using Entities = WelmeRel.Notes.Directory.Entities;
using WelmeRel.Online.Directory;
using Privitix.Web.Services;

namespace WelmeRel.Notes.Web.Service
{
	/// <summary>
	/// Provides services for notes
	/// </summary>
	public abstract class NotesFacade : ServiceFacadeBase
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Create a new note
		/// </summary>
		/// <param name="note"></param>
		public void CreateNote(int iAppID, Note note)
		{
			Session session = GetSession(iAppID);
			m_assertWriteNotePrivilege(session, note.NoteType, note.ObjectID);

			if (note.AppID <= 0)
			{
				note.AppID = iAppID;
			}
			else if (note.AppID != iAppID)
			{
				throw new NoteException("Notes can only be created within the logged in application");
			}

			//------------ Domain Logic Here ------------
			NoteManager nManager = new NoteManager();
			nManager.SaveNewNote(note);
		}

		/// <summary>
		/// Add text to a note. This can be used for replying to a note.
		/// </summary>
		/// <param name="text">the text to add, referencing its note</param>
		public void AddNoteText(int iAppID, NoteText text)
		{
			Session session = GetSession(iAppID);

			NoteReader reader = new NoteReader();
			Note note = reader.GetVanillaNoteByID(text.NoteID);

			m_assertWriteNotePrivilege(session, note.NoteType, note.ObjectID);

			NoteManager nManager = new NoteManager();
			nManager.SaveNoteText(text);
		}

		/// <summary>
		/// Set the note as read for the user
		/// </summary>
		public void MarkAsRead(int iAppID, NoteUser user)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);
			m_assertOwnNoteUser(session, user);

			NoteManager nManager = new NoteManager();
			nManager.SetRead(user, true);
		}

		/// <summary>
		/// Archives a note, the note will always be readable within the system but a note is in active and if set to archived
		/// it will be invisable fromm most results and is seen as read even if has never been opened
		/// </summary>
		public void ArchiveNote(int iAppID, NoteUser user, bool bArchive)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);
			m_assertOwnNoteUser(session, user);

			NoteManager nManager = new NoteManager();
			nManager.SetOpen(user, !bArchive);
		}

		/// <summary>
		/// Deletes a note
		/// </summary>
		/// <param name="iNoteID">the id of the note</param>
		public void DeleteNote(int iAppID, int iNoteID)
		{
			Session session = GetSession(iAppID);
			m_assertDeleteNote(session);

			NoteReader reader = new NoteReader();
			Note note = reader.GetVanillaNoteByID(iNoteID);
			if (note.NoteType == NoteType.User)
			{
				session.AssertUserLevelAccess(note.ObjectID);
			}

			NoteManager nManager = new NoteManager();

			//------------ Domain Logic Here ------------			
			nManager.DeleteNote(iNoteID);
		}

		/// <summary>
		/// Pins or unpins a note
		/// </summary>
		public void PinNote(int iAppID, NoteUser noteUser, bool bPin)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);
			m_assertOwnNoteUser(session, noteUser);

			NoteManager nManager = new NoteManager();
			nManager.PinNote(noteUser, bPin);			
		}

		public void ModifyNoteRecipients(int iAppID, int iNoteID, NoteUser[] lstNoteUsers)
		{
			Session session = GetSession(iAppID);

			NoteReader noteReader = new NoteReader();
			Note note = noteReader.GetNoteByID(iNoteID);

			// Get Users of the note which are not visable to this caller for perserving them, if any
			List<NoteUser> lstUsersToPerserve = new List<NoteUser>(lstNoteUsers);

			foreach (NoteUser user in note.NoteUsers)
			{
				if (!session.CheckUserLevelAccess(user.UserID))
				{
					lstUsersToPerserve.Add(user);
				}
			}

			m_assertWriteNotePrivilege(session, note.NoteType, note.ObjectID);		

			NoteManager nManager = new NoteManager();
			nManager.ModifyNoteRecipients(iNoteID, lstUsersToPerserve);
		}

		public void ModifyNoteCategories(int iAppID, int iNoteID, NoteCategory[] lstNoteCategogies)
		{
			Session session = GetSession(iAppID);

			NoteReader noteReader = new NoteReader();
			Note note = noteReader.GetVanillaNoteByID(iNoteID);

			m_assertWriteNotePrivilege(session, note.NoteType, note.ObjectID);

			NoteManager nManager = new NoteManager();
			nManager.ModifyNoteCategories(iNoteID, new List<NoteCategory>(lstNoteCategogies));
		}

		public void CreateEditNoteCategory(int iAppID, NoteCategory category)
		{
			Session session = GetSession(iAppID);

			session.AssertApplicationPrivileges(Entities.Privileges.CreateCategory);

			if (category.ID > 0)
			{
				m_assertCategoryInApplication(iAppID, category);

				NoteManager nManager = new NoteManager();
				nManager.UpdateNoteCategory(category);
			}
			else
			{
				NoteCategoryReader noteCategoryReader = new NoteCategoryReader();
				if (noteCategoryReader.GetCategoryByNameAndApplication(category.Name, iAppID) == null)
				{
					category.ApplicationID = iAppID;

					//------------ Domain Logic Here ------------				
					NoteManager nManager = new NoteManager();
					nManager.SaveNoteCategory(category);
				}
				else
				{
					string strError = session.Locale.Lang.Modules["Notes"].Server["Category already exists"];
					throw new NoteException(strError);
				}
			}
		}

		public void DeleteNoteCategory(int iAppID, NoteCategory noteCategory)
		{
			Session session = GetSession(iAppID);

			session.AssertApplicationPrivileges(Entities.Privileges.DeleteCategory);
			m_assertCategoryInApplication(iAppID, noteCategory);

			NoteManager nManager = new NoteManager();
			nManager.DeleteCategory(noteCategory);
		}





		/// <summary>
		/// Return a listing of notes by supplied objectID and type
		/// </summary>
		/// <param name="iObjectID">An id referencing an object you want notes from</param>
		/// <param name="noteType">which type of object the objectID references</param>
		/// <returns>a listing of notes if they are found</returns>
		public IEnumerable<WelmeRel.Notes.Directory.Note> GetNotesByObjectIDAndType(int iAppID, int iObjectID, WelmeRel.Notes.Directory.NoteType noteType, int iStartIndex, int iCount)
		{
			Session session = GetSession(iAppID);

			m_assertReadNotePrivilege(session, noteType, iObjectID);

			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetNotesByObjectID(iObjectID, iAppID, session.UserID, noteType, iStartIndex, iCount);
			return m_FilterNotes(lstNotes, session);
		}

		/// <summary>
		/// Return a listing of notes by supplied objectID and type if they have been updated since the date supplied
		/// </summary>
		/// <param name="iObjectID">An id referencing an object you want notes from</param>
		/// <param name="noteType">which type of object the objectID references</param>
		/// <param name="dtSince">The cutoff date for the notes to be retrived</param>
		/// <returns>a listing of notes if they are found</returns>
		public IEnumerable<Note> GetUpdatedNotesForObject(int iAppID, int iObjectID, WelmeRel.Notes.Directory.NoteType noteType, DateTime dtSince)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session, noteType, iObjectID);

			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetUpdatedNotesForObject(iObjectID, iAppID, noteType, dtSince);
			return m_FilterNotes(lstNotes, session);			
		}



		public IEnumerable<Note> GetNotesByObjectAndSearchString(int iAppID, int iObjectID, WelmeRel.Notes.Directory.NoteType noteType, string strSearchString, DateTime dtMin, DateTime dtMax)
		{
			Session session = GetSession(iAppID);

			m_assertReadNotePrivilege(session, noteType, iObjectID);
			
			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetNotesByObjectAndSearchString(iObjectID, iAppID, session.UserID, noteType, strSearchString, dtMin, dtMax);

			return m_FilterNotes(lstNotes, session);
		}

		public IEnumerable<Note> GetNotesByObjectAndCategory(int iAppID, int iObjectID, WelmeRel.Notes.Directory.NoteType noteType, string strCategoryName, DateTime dtMin, DateTime dtMax)
		{
			Session session = GetSession(iAppID);

			m_assertReadNotePrivilege(session, noteType, iObjectID);

			NoteCategoryReader categoryReader = new NoteCategoryReader();
			NoteCategory category = categoryReader.GetCategoryByNameAndApplication(strCategoryName, iAppID);

			if (null == category)
			{
				throw new NoteException(String.Format("Category {0} not found", strCategoryName));
			}					

			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetNotesByCategoryForObject(category, iObjectID, noteType, dtMin, dtMax);

			return m_FilterNotes(lstNotes, session);
		}


		/// <summary>
		/// Returns all notes for the current user which may contain multiple note types, if the notes have been updated
		/// since the supplied date
		/// </summary>
		/// <param name="dtSince">The cutoff date for the notes</param>
		public IEnumerable<WelmeRel.Notes.Directory.Note> GetUpdatedNotesForUser(int iAppID, DateTime dtSince, bool bIncludeClosed)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);

			//------------ Domain Logic Here ------------			
			int iUserID = session.UserID;

			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetUpdatedNotesForUser(iUserID, iAppID, dtSince, bIncludeClosed);

			return m_FilterNotes(lstNotes, session);
			
		}

		/// <summary>
		/// Returns all notes for the current user by startIndex and count if supplied
		/// </summary>
		/// <param name="iCount">Count of 0 or less will return all records</param>
		public IEnumerable<WelmeRel.Notes.Directory.Note> GetNotesForUser(int iAppID, bool bIncludeClosed, int iStartIndex, int iCount)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);

			//------------ Domain Logic Here ------------			
			int iUserID = session.UserID;

			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetNotesForUser(iUserID, iAppID, iStartIndex, iCount, bIncludeClosed);

			return m_FilterNotes(lstNotes, session);						
		}

		public IEnumerable<Note> GetNotesByUserAndSearchString(int iAppID, string strSearchString, DateTime dtMin, DateTime dtMax, bool bIncludeClosed)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);

			int iUserID = session.UserID;

			NoteReader noteReader = new NoteReader();
			IEnumerable<Note> lstNotes = noteReader.GetNotesByUserAndSearchString(iUserID, iAppID, strSearchString, dtMin, dtMax, bIncludeClosed);

			return m_FilterNotes(lstNotes, session);
		}

		public IEnumerable<Note> GetNotesByUserAndCategory(int iAppID, string strCategoryName, DateTime dtMin, DateTime dtMax, bool bIncludeClosed)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);
			
			NoteCategoryReader categoryReader = new NoteCategoryReader();
			NoteCategory category = categoryReader.GetCategoryByNameAndApplication(strCategoryName, iAppID);

			if (null == category)
			{
				throw new NoteException(String.Format("Category {0} not found", strCategoryName));
			}

			int iUserID = session.UserID;

			NoteReader noteReader = new NoteReader();			
			IEnumerable<Note> lstNotes = noteReader.GetNotesByCategoryForUser(category, iUserID, dtMin, dtMax, bIncludeClosed);

			return m_FilterNotes(lstNotes, session);	
		}

		public IEnumerable<NoteCategory> GetNoteCategories(int iAppID)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);

			NoteCategoryReader noteCategoryReader = new NoteCategoryReader();
			return noteCategoryReader.GetNoteCategoriesForApplication(iAppID);
		}

		/// <summary>
		/// Returns all notes users if the caller has privileges to see them
		/// Since levels are coupled with privileges the system can return notes users with different levels than the caller and still a note can be created
		/// with privileges that are visable to the caller.
		/// </summary>
		/// <returns>A set of NoteUsers</returns>
		public List<NoteUser> GetNoteUsers(int iAppID)
		{
			Session session = GetSession(iAppID);
			m_assertReadNotePrivilege(session);
			
			List<NoteUser> lstNoteUsers = new List<NoteUser>();
			
			GateUserReader gateUserReader = new GateUserReader();
			IEnumerable<GateUserBag> gateUsersAll = gateUserReader.GetGateUserByApplication(iAppID);
			IEnumerable<GateUserBag> gateUsersFiltered = session.FilterUserLevelDataAccess(gateUsersAll, delegate(GateUserBag user) { return user.Id; });

			Privitix.Directory.Security.PrivilegeManager privManager = new Privitix.Directory.Security.PrivilegeManager();
			Privitix.Directory.Security.RoleTag[] roleArray = new List<Privitix.Directory.Security.RoleTag>(privManager.GetRoles(iAppID)).ToArray();
						
			foreach (GateUserBag gateUser in gateUsersFiltered)
			{
				if (PrivilegeManager.AccessController.CheckAccess(roleArray, gateUser.Id, Entities.Privileges.ReadNotes))
				{
					string strUserName = String.IsNullOrEmpty(gateUser.Name) ? gateUser.Username : gateUser.Name;
					
					NoteUser noteUser = new NoteUser(0, gateUser.Id, strUserName, false);
					lstNoteUsers.Add(noteUser);
				}
			}

			return lstNoteUsers;
		}
						
		private void m_assertReadNotePrivilege(Session session)
		{
			m_assertReadNotePrivilege(session, null, null);
		}

		private void m_assertReadNotePrivilege(Session session, NoteType? type, int? iObjectID)
		{
			session.AssertApplicationPrivileges(Entities.Privileges.ReadNotes);

			if (type != null && type.Value == NoteType.User)
			{
				session.AssertUserLevelAccess(iObjectID.Value);
			}
		}

		private void m_assertWriteNotePrivilege(Session session)
		{
			m_assertWriteNotePrivilege(session, null, null);
		}

		private void m_assertWriteNotePrivilege(Session session, NoteType? type, int? iObjectID)
		{
			session.AssertApplicationPrivileges(Entities.Privileges.WriteNotes);

			if (type != null && type.Value == NoteType.User)
			{
				session.AssertUserLevelAccess(iObjectID.Value);
			}
		}

		private void m_assertCreateCategoryPrivilege(Session session)
		{
			session.AssertApplicationPrivileges(Entities.Privileges.CreateCategory);
		}

		private void m_assertDeleteCategoryPrivilege(Session session)
		{
			session.AssertApplicationPrivileges(Entities.Privileges.DeleteCategory);
		}

		private void m_assertOwnNoteUser(Session session, NoteUser user)
		{
			if (user.UserID != session.UserID)
			{
				throw new NoteException("Note state can only be changed for the logged in user");
			}
		}

		private void m_assertCategoryInApplication(int iAppID, NoteCategory category)
		{
			foreach (NoteCategory existing in new NoteCategoryReader().GetNoteCategoriesForApplication(iAppID))
			{
				if (existing.ID == category.ID)
				{
					return;
				}
			}
			throw new NoteException("Categories can only be edited within the logged in application");
		}

		private void m_assertDeleteNote(Session session)
		{
			session.AssertApplicationPrivileges(Entities.Privileges.DeleteNotes);
		}

		private IEnumerable<Note> m_FilterNotes(IEnumerable<Note> lstNotes, Session session)
		{
			foreach (Note note in lstNotes)
			{
				if (note.NoteType != NoteType.User || session.CheckUserLevelAccess(note.ObjectID))
				{					
					yield return note;
				}				
			}
		}		
	}


}
