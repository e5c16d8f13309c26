/*
 * Describes a note category that belongs to one application, with an ID, name and description, and
 * can be serialized as a view model. NoteManager refuses to save a category whose Name is null or
 * empty.
 */
using System;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Notes.Directory
{
    [Serialize]
    public class NoteCategory : ViewBag
    {
        public NoteCategory()
        {
        }

        public NoteCategory(int iID, int iAppID, String strName, String strDescription)
        {
            ID = iID;
            ApplicationID = iAppID;
            Name = strName;
            Description = strDescription;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public int ApplicationID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public String Description { get; set; }
    }
}
