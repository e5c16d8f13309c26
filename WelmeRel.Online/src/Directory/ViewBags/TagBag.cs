/*
 * Copies a user tag into a serializable bag with its ID, name, description and user IDs, with the
 * IDs written as "userIds".
 */
using Privitix.Web;
using Privitix.Serialization;

using Privitix.Directory;

using Privitix.Validation.Framework.Attributes;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class TagBag : ViewBag
    {
        public TagBag()
        {
        }

        public TagBag(UserTag tag)
            : this()
        {
            ID = tag.ID;
            Name = tag.Name;
            Description = tag.Description;
#pragma warning disable 0612, 0618            
            UserIDs = new System.Collections.Generic.List<int>(tag.UsersIDs).ToArray();
#pragma warning restore 0612, 0618            
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        [Required(" ")]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize("userIds")]
        public int[] UserIDs { get; set; }
    }
}
