/*
 * Carries a user's editable details as a serializable view bag, with attributes on each property
 * bounding its length and format for validation; Empty supplies a bag where every string except
 * Description is blank and fuel consumption is unset.
 */
using Privitix.Serialization;
using Privitix.Validation.Framework.Attributes;
using Privitix.Web;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class UserDetailsBag : ViewBag
    {
        [Serialize]
        [Required]
        [MinLength(3)]
        [MaxLength(15)]
        public string Username { get; set; }

        /// <summary>
        /// Password carries RequiredOnNew instead of the Required used on the other mandatory
        /// fields.
        /// </summary>
        [Serialize]
        [RequiredOnNew]
        [MinLength(3)]
        [MaxLength(32)]
        public string Password { get; set; }

        [Serialize]
        [Required]
        [MaxLength(30)]
        public string Name { get; set; }

        [Serialize]
        [Required]
        [MaxLength(30)]
        public string Surname { get; set; }

        [Serialize]
        [Required]
        [MaxLength(128)]
        [Privitix.Validation.Framework.Attributes.EmailAttribute]
        [Privitix.Validation.Framework.Attributes.Pattern("^[a-zA-Z0-9.!#$%&’*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\\.[a-zA-Z0-9-]+)*$", "Please  enter a valid email address.")]
        public string Email { get; set; }

        /// <summary>
        /// The pattern accepts a plus sign followed by zero or more digits, so "+4712345678"
        /// passes, "4712345678" fails, and a lone "+" also matches.
        /// </summary>
        [Serialize]
        [Required]
        [MaxLength(32)]
        [Privitix.Validation.Framework.Attributes.Pattern("^\\+\\d*$", "Please enter a valid phone number.")]
        public string PhoneNumber { get; set; }

        [Serialize]
        [MaxLength(255)]
        public string Description { get; set; }

        [Serialize]
        public double? ExpectedFuelConsumption { get; set; }

        public static UserDetailsBag Empty
        {
            get { 
                // Description is not set here and stays null, while the other strings are empty.
                return new UserDetailsBag { Username = "", Password="",Name="", Surname="", Email="",PhoneNumber="", ExpectedFuelConsumption = null }; 
            }
        }
    }
}
