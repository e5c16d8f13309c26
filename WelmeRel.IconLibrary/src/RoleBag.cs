using Privitix.Serialization;
using Privitix.Web;
using Privitix.Validation.Client;

namespace WelmeRel.IconLibrary
{
    /// <summary>
    /// Role bag contains information about one role
    /// </summary>
    [Serialize]
    public class RoleBag : ViewBag
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RoleBag()
        {
        }

        /// <summary>
        /// Gets or sets row ID
        /// </summary>
        [Serialize("id")]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets name of the role
        /// </summary>
        [Serialize]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets description of the role
        /// </summary>
        [Serialize]
        public string Description { get; set; }
    }
}
