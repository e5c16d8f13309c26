/*
 * Holds the details of one user as a serializable view bag. Each property wraps a private field
 * and carries attributes that mark it for serialization and set validation limits: required
 * fields, a length range, maximum lengths, an e-mail format and a phone-number pattern. The static
 * Empty property builds a blank instance to start a new record from.
 */
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web;
namespace WelmeRel.Admin.Service.ViewBags
{
    [Serialize]
    public class UserDetailsBag : ViewBag
    {
        // Fields...
        private string username;
        private string password;
        private string name;
        private string surname;
        private string email;
        private string phoneNumber;
        private string description;
        private double? expectedFuelConsumption;

        public UserDetailsBag()
        {
        }


        [Serialize]
        [Required]
        [RangeLength(3, 15)]
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                this.username = value;
            }
        }

        [Serialize]
        [RangeLength(3, 32)]
        [Required(true)]
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        [Serialize]
        [Required, MaxLength(0x1e)]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        [Serialize, Required(true), MaxLength(0x1e)]
        public string Surname
        {
            get
            {
                return this.surname;
            }
            set
            {
                this.surname = value;
            }
        }

        /// <summary>
        /// 0x80 allows up to 128 characters, on top of the e-mail format check.
        /// </summary>
        [Serialize, Email, MaxLength(0x80), Required(true)]
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

        /// <summary>
        /// The pattern takes a plus sign followed only by digits, so "+4412345" passes, "0044 12"
        /// fails and a lone "+" matches; 0x20 caps the length at 32 characters.
        /// </summary>
        [MaxLength(0x20), RegExp("Please enter a valid phone number.", @"^\+\d*$"), Required(true), Serialize]
        public string PhoneNumber
        {
            get
            {
                return this.phoneNumber;
            }
            set
            {
                this.phoneNumber = value;
            }
        }

        /// <summary>
        /// 0xff caps the description at 255 characters.
        /// </summary>
        [MaxLength(0xff), Serialize, Required(true)]
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Nullable so that no value can be stored, and it has no validation attributes, so any
        /// double or null passes.
        /// </summary>
        [Serialize]
        public double? ExpectedFuelConsumption
        {
            get
            {
                return this.expectedFuelConsumption;
            }
            set
            {
                this.expectedFuelConsumption = value;
            }
        }

        public static UserDetailsBag Empty
        {
            get
            {
                // Each read builds a new instance, so a caller can change the returned bag without
                // affecting any other. Every string except Description starts empty; Description
                // is not set and stays null, and the fuel value is null.
                UserDetailsBag bag = new UserDetailsBag
                {
                    Username = "",
                    Password = "",
                    Name = "",
                    Surname = "",
                    Email = "",
                    PhoneNumber = "",
                    ExpectedFuelConsumption = null
                };
                return bag;
            }
        }
    }
}
