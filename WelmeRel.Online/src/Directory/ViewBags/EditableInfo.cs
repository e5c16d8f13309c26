/*
 * Serializable record with an item ID, an application ID and an application name, sent to the page
 * under the property names.
 */
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class EditableInfo : ViewBag
    {
        public EditableInfo()
        {
        }

        [Serialize]
        public int ID { get; set; }

        [Serialize]
        public int ApplicationID { get; set; }

        [Serialize]
        public string ApplicationName { get; set; }

    }
}
