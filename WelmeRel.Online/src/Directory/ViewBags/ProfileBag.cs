/*
 * Serializable profile entry with an ID written as "id" and a name; DeviceDefinitionBag holds an
 * array of them.
 */
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class ProfileBag
    {
        [Serialize("id")]
        public int Id { get; set; }

        [Serialize]
        public string Name { get; set; }

        public ProfileBag()
        {
        }       
    }
}
