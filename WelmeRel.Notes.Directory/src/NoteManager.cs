/*
 * Coordinates writes to notes, their recipients, texts and categories, using a fresh reader or
 * writer object for each record. Operations that touch several records run inside an
 * AutoTransaction and reach Commit only after every step has finished without throwing. After
 * changing a recipient or the category links, several methods reload the note and call
 * NoteWriter.Update with nothing changed, which restamps the note's dirty timestamp. SaveNewNote
 * saves the note row first because its ID is copied into every user, text and category link that
 * follows.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Notes.Directory
{
    public class NoteManager
    {
        public NoteManager()
        {
        }

        /// <summary>
        /// Saves a new note and all the associated info with it
        /// </summary>
        /// <param name="note"></param>
        /// <returns></returns>
        public int SaveNewNote(Note note)
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                // Validation runs inside the transaction scope, so a rejected note throws before
                // anything is written or committed.
                if (note.NoteUsers.Count < 1)
                    throw new NoteException("A note has to have at least 1 user");

                // At least one user must have Owner set. The owner's ID later becomes the default
                // author of the text.
                if (!note.NoteUsers.Exists(a => a.Owner))
                    throw new NoteException("A note has to have an owner");

                // Exactly one text is required; a note with zero texts or with two texts both
                // throw.
                if (note.NoteTexts.Count != 1)
                    throw new NoteException("A note needs to have a NoteText");

                // A text timestamp equal to DateTime.MinValue counts as unset and is replaced by
                // the current UTC time. The note's range then collapses to that single instant.
                // For example, a text stamped 09:00 gives both MinTimestamp and MaxTimestamp the
                // value 09:00.
                DateTime dtMin = note.NoteTexts[0].Timestamp == DateTime.MinValue ? DateTime.UtcNow : note.NoteTexts[0].Timestamp;
                note.MaxTimestamp = dtMin;
                note.MinTimestamp = dtMin;

                NoteWriter noteWriter = new NoteWriter();
                // The note is saved and updated before its children, because the loops below read
                // noteWriter.ID as the key that links each child to the note.
                noteWriter.SaveNote(note);
                noteWriter.Update();

                int iOwnerUserID = 0;

                foreach (NoteUser user in note.NoteUsers)
                {
                    user.NoteID = noteWriter.ID;

                    // An owner starts with the note already read. Other users keep the Read value
                    // they came with.
                    if (user.Owner)
                        user.Read = true;

                    NoteUserWriter noteUserWriter = new NoteUserWriter();
                    noteUserWriter.AddUpdateNoteUser(user);
                    noteUserWriter.Update();

                    // UserID is read back from the writer after Update. If several users are
                    // marked as owner, the last one in the list wins.
                    if (user.Owner)
                        iOwnerUserID = noteUserWriter.UserID;
                }

                foreach (NoteText text in note.NoteTexts)
                {
                    text.NoteID = noteWriter.ID;

                    // A text without a positive author ID is credited to the owner, which is why
                    // the users are saved before the texts.
                    if (text.UserID <= 0)
                        text.UserID = iOwnerUserID;

                    // Only one text exists at this point, so an unset timestamp receives the same
                    // instant chosen for dtMin above.
                    text.Timestamp = text.Timestamp == DateTime.MinValue ? dtMin : text.Timestamp;
                    
                    NoteTextWriter noteTextWriter = new NoteTextWriter();
                    noteTextWriter.AddNoteText(text);
                    noteTextWriter.Update();
                }

                foreach (NoteCategory noteCategory in note.NoteCategories)
                {
                    NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
                    // Loads each category by its ID and adds the new note's ID to that category's
                    // note list.
                    noteCategoryWriter.AddCategoryToNote(noteWriter.ID, noteCategory);
                    noteCategoryWriter.Update();
                }

                trans.Commit();
                return noteWriter.ID;
            }
        }

        /// <summary>
        /// Inserts the NoteText into the database and updates all note users of the note.
        /// 
        /// The sender will have its read flag set to true, while all the others will be set to false.
        /// </summary>
        /// <param name="text"></param>
        public void SaveNoteText(NoteText text)
        {
            // The text is inserted first. Its NoteID selects which users and which note row are
            // updated below.
            using (AutoTransaction trans = new AutoTransaction())
            {
                NoteTextWriter noteTextWriter = new NoteTextWriter();
                noteTextWriter.AddNoteText(text);
                noteTextWriter.Update();

                NoteUserReader noteUserReader = new NoteUserReader();
                IEnumerable<NoteUser> users = noteUserReader.GetNoteUsersByNoteID(text.NoteID);

                foreach (NoteUser user in users)
                {
                    NoteUserWriter noteUserWriter = new NoteUserWriter();
                    noteUserWriter.LoadByUserIDAndNoteID(user.UserID, user.NoteID);

                    // Only the author of the text ends up as read; every other user, including the
                    // owner when the owner did not write it, becomes unread. Every user's note is
                    // reopened.
                    noteUserWriter.Read = user.UserID == text.UserID;
                    noteUserWriter.Open = true;
                    noteUserWriter.Update();
                }

                NoteWriter noteWriter = new NoteWriter();
                noteWriter.LoadByID(text.NoteID);

                // Widens the note's time range on one side only. With a range of 10:00 to 12:00, a
                // 13:00 text moves MaxTimestamp and a 09:00 text moves MinTimestamp. An 11:00 text
                // triggers no Update, so the dirty timestamp stays unchanged.
                if (noteWriter.MaxTimestamp < text.Timestamp)
                {
                    noteWriter.MaxTimestamp = text.Timestamp;
                    noteWriter.Update();
                }
                else if (noteWriter.MinTimestamp > text.Timestamp)
                {
                    noteWriter.MinTimestamp = text.Timestamp;
                    noteWriter.Update();
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Changes one recipient's read flag. It then reloads the note and updates it unchanged, so
        /// NoteWriter.Update restamps the dirty timestamp in the same transaction.
        /// </summary>
        public void SetRead(NoteUser user, Boolean bRead)
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                NoteUserWriter noteUserWriter = new NoteUserWriter();
                noteUserWriter.LoadByUserIDAndNoteID(user.UserID, user.NoteID);
                noteUserWriter.Read = bRead;
                noteUserWriter.Update();

                NoteWriter noteWriter = new NoteWriter();
                noteWriter.LoadByID(user.NoteID);
                noteWriter.Update();

                trans.Commit();
            }
        }

        /// <summary>
        /// Follows the same pattern as SetRead but changes the Open flag.
        /// </summary>
        public void SetOpen(NoteUser user, Boolean bOpen)
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                NoteUserWriter noteUserWriter = new NoteUserWriter();
                noteUserWriter.LoadByUserIDAndNoteID(user.UserID, user.NoteID);
                noteUserWriter.Open = bOpen;
                noteUserWriter.Update();

                NoteWriter noteWriter = new NoteWriter();
                noteWriter.LoadByID(user.NoteID);
                noteWriter.Update();

                trans.Commit();
            }
        }

        /// <summary>
        /// Marks the note as deleted.
        /// </summary>
        /// <param name="iNoteID"></param>
        public void DeleteNote(int iNoteID)
        {
            // Sets the Deleted flag and saves, rather than calling Remove. No transaction is
            // opened because only one writer is updated.
            NoteWriter noteWriter = new NoteWriter();
            noteWriter.LoadByID(iNoteID);
            noteWriter.Deleted = true;
            noteWriter.Update();
        }

        /// <summary>
        /// Changes the pinned flag for the note for this user
        /// </summary>
        /// <param name="noteUser"></param>
        /// <param name="bPin"></param>
        public void PinNote(NoteUser noteUser, Boolean bPin)
        {
            // Pinning is stored per recipient. The note is then updated unchanged only to restamp
            // its dirty timestamp. Unlike SetRead, neither update is wrapped in an
            // AutoTransaction.
            NoteUserWriter ownerWriter = new NoteUserWriter();
            ownerWriter.LoadByUserIDAndNoteID(noteUser.UserID, noteUser.NoteID);
            ownerWriter.Pinned = bPin;
            ownerWriter.Update();

            NoteWriter noteWriter = new NoteWriter();
            noteWriter.LoadByID(noteUser.NoteID);
            noteWriter.Update();
        }

        /// <summary>
        /// Save a new note category
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public int SaveNoteCategory(NoteCategory category)
        {
            // Rejects only null and the empty string, so a name made of spaces passes.
            if (category.Name == null || category.Name.Equals(String.Empty))
                throw new NoteException("Name cannot be empty");

            NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
            noteCategoryWriter.AddNoteCategory(category);
            noteCategoryWriter.Update();

            // The ID is read only after Update has run.
            return noteCategoryWriter.ID;
        }

        /// <summary>
        /// Updates a note category
        /// </summary>
        /// <param name="category"></param>
        public void UpdateNoteCategory(NoteCategory category)
        {
            // Copies only Name and Description from the argument onto the stored category; its
            // other stored values are left as they are.
            NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
            noteCategoryWriter.LoadByID(category.ID);
            noteCategoryWriter.Name = category.Name;
            noteCategoryWriter.Description = category.Description;
            noteCategoryWriter.Update();
        }

        /// <summary>
        /// Deletes a category (and all the references to it)
        /// </summary>
        /// <param name="category"></param>
        public void DeleteCategory(NoteCategory category)
        {
            // Only category.ID is used; the other fields of the argument are ignored.
            NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
            noteCategoryWriter.LoadByID(category.ID);
            noteCategoryWriter.Remove();
            noteCategoryWriter.Update();
        }

        /// <summary>
        /// Modifies a note, excahanging the categories to the values in the supplied list
        /// </summary>
        /// <param name="iNoteID"></param>
        /// <param name="lstNoteCategogies"></param>
        public void ModifyNoteCategories(int iNoteID, List<NoteCategory> lstNoteCategogies)
        {
            // The stored note is fetched first. If it is missing, NoteException is thrown before
            // any transaction is opened.
            NoteReader noteReader = new NoteReader();
            Note note = noteReader.GetNoteByID(iNoteID);

            List<NoteCategory> lstCommonCategory = new List<NoteCategory>();

            if (note != null)
            {
                using (AutoTransaction trans = new AutoTransaction())
                {
                    // Computes a set difference by ID and changes the caller's list in place. For
                    // example, with stored categories 1, 2, 3 and requested 2, 3, 4, the common 2
                    // and 3 are taken out. The caller's list is left holding 4, to add, and after
                    // the next loop note.NoteCategories holds 1, to remove.
                    foreach (NoteCategory category in note.NoteCategories)
                    {
                        // Only the first match is removed for each stored category, so a repeated
                        // ID in the request survives into the add loop.
                        int iCategoryIndex = lstNoteCategogies.FindIndex(p => p.ID == category.ID);

                        if (iCategoryIndex >= 0)
                        {
                            lstCommonCategory.Add(category);
                            lstNoteCategogies.RemoveAt(iCategoryIndex);
                        }
                    }

                    // Common entries are removed in a second pass, because changing
                    // note.NoteCategories inside the foreach over it would throw
                    // InvalidOperationException.
                    foreach (NoteCategory category in lstCommonCategory)
                    {
                        note.NoteCategories.Remove(category);
                    }

                    // The categories left here are the ones no longer requested, and each is
                    // unlinked from the note.
                    foreach (NoteCategory category in note.NoteCategories)
                    {
                        NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
                        noteCategoryWriter.RemoveCategoryFromNote(iNoteID, category);
                        noteCategoryWriter.Update();
                    }

                    foreach (NoteCategory category in lstNoteCategogies)
                    {
                        NoteCategoryWriter noteCategoryWriter = new NoteCategoryWriter();
                        noteCategoryWriter.AddCategoryToNote(iNoteID, category);
                        noteCategoryWriter.Update();
                    }

                    // The note is updated unchanged so that its dirty timestamp reflects the
                    // category change.
                    NoteWriter noteWriter = new NoteWriter();
                    noteWriter.LoadByID(iNoteID);
                    noteWriter.Update();
                    trans.Commit();
                }
            }
            else
            {
                throw new NoteException(String.Format("Note with ID {0} doesn't exist", iNoteID));
            }
            
        }

        /// <summary>
        /// Uses the same set difference as ModifyNoteCategories but matches on UserID. The caller's
        /// list is trimmed down to only the new recipients, and a missing note throws
        /// NoteException.
        /// </summary>
        public void ModifyNoteRecipients(int iNoteID, List<NoteUser> lstNoteUsers)
        {
            NoteReader noteReader = new NoteReader();
            Note note = noteReader.GetNoteByID(iNoteID);

            List<NoteUser> lstCommonUser = new List<NoteUser>();

            if (note != null)
            {
                using (AutoTransaction trans = new AutoTransaction())
                {
                    foreach (NoteUser user in note.NoteUsers)
                    {
                        int iUserIndex = lstNoteUsers.FindIndex(p => p.UserID == user.UserID);

                        // A user already on the note keeps its stored Read, Open, Owner and Pinned
                        // values. Whatever flags the matching request entry carries are ignored.
                        if (iUserIndex >= 0)
                        {
                            lstCommonUser.Add(user);
                            lstNoteUsers.RemoveAt(iUserIndex);
                        }
                    }

                    foreach (NoteUser user in lstCommonUser)
                    {
                        note.NoteUsers.Remove(user);
                    }

                    // Each dropped recipient is loaded by the user and note IDs taken from the
                    // stored note, then removed.
                    foreach (NoteUser user in note.NoteUsers)
                    {
                        NoteUserWriter noteUserWriter = new NoteUserWriter();
                        noteUserWriter.LoadByUserIDAndNoteID(user.UserID, user.NoteID);
                        noteUserWriter.Remove();
                        noteUserWriter.Update();
                    }

                    foreach (NoteUser user in lstNoteUsers)
                    {
                        // NoteID is overwritten here, so incoming users need not carry the right
                        // value.
                        user.NoteID = iNoteID;

                        NoteUserWriter noteUserWriter = new NoteUserWriter();
                        // New recipients are added with the flags they carry and are linked to
                        // this note.
                        noteUserWriter.AddNoteUser(user);
                        noteUserWriter.Update();
                    }

                    NoteWriter noteWriter = new NoteWriter();
                    noteWriter.LoadByID(iNoteID);
                    noteWriter.Update();
                    trans.Commit();
                }
            }
            else
            {
                throw new NoteException(String.Format("Note with ID {0} doesn't exist", iNoteID));
            }
        }
    }
}
