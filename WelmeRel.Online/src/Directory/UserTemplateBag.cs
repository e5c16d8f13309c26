/*
 * Describes a serializable user template: an ID, a name, a map of per-field settings keyed by
 * field ID and an optional custom field template, exposed as a view bag that represents the
 * UserTemplate business object. DefaultItems builds a fresh map of every known field with its
 * visibility, required flag and default value. HasEditUsersAccess reads the roles entry of Items,
 * resolves each role GUID to a template under the vehicle tracker application template, and checks
 * the session's _EditUsers privilege on each resolved object.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Validation.Client;
using Privitix.Serialization;
using WelmeRel.CustomFields;
using Privitix.Templating;
using Privitix.Web;

namespace WelmeRel.Online.Directory
{
	[Serialize()]
	public class UserTemplateBag : ViewBag, IBORepresentation
	{
		public UserTemplateBag()
		{
		}

		#region Properties ----------------------------------------

		[Serialize("id")]
		public int ID { get; set; }

		/// <summary>
		/// Serialized as userTemplateName rather than name, and marked Required for validation.
		/// </summary>
		[Serialize("userTemplateName"), Required]
		public string Name { get; set; }

	    /// <summary>
	    /// The getter is fixed at false and the private setter discards any value, so this class
	    /// always reports false; being virtual, a derived bag can return another value.
	    /// </summary>
	    [Serialize("isAccessMask")]
	    public virtual bool IsAccessMask
	    {
	        get { return false; }
            private set { }
	    }

		/// <summary>
		/// Maps a field ID such as "username" or "device1.deviceIMEI" to its settings; DefaultItems
		/// yields keys of this form, and HasEditUsersAccess looks up "roles" here.
		/// </summary>
		[Serialize()]
        public Dictionary<string, UserTemplateItemBag> Items { get; set; }
		
		[Serialize]
		public CustomFieldTemplateBag CustomFieldTemplate { get; set; }
		#endregion
	  

        /// <summary>
        /// Each read builds and returns a new dictionary, so a caller can change the returned items
        /// without affecting later reads. Dictionary.Add throws ArgumentException on a repeated
        /// key, so every added field ID must be unique in this list.
        /// </summary>
        public static Dictionary<string, UserTemplateItemBag> DefaultItems
        {
            get
            {
                // WARNING!
                // Dont change any stored values on existing items

                // To add new items, add them at the end

                var defaultItems = new Dictionary<string, UserTemplateItemBag>();
               
                defaultItems.Add("userType.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue=""});
                // Outside the device blocks, username and name are the only entries marked
                // Required.
                defaultItems.Add("username", new UserTemplateItemBag { Visible = true, Required = true, DefaultValue = "" });
                defaultItems.Add("password", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
               
                defaultItems.Add("name", new UserTemplateItemBag { Visible = true, Required = true, DefaultValue = "" });
                defaultItems.Add("surname", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                
                defaultItems.Add("email", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("phoneNumber", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("description", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
               
                defaultItems.Add("expectedFuelConsumption", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });

                // DriverInfos visibility

                defaultItems.Add("driverInfo.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = null});
                defaultItems.Add("driverInfo.driverID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("driverInfo.defaultVehicle", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                // roles and tags default to an empty string array, not a string;
                // HasEditUsersAccess casts the roles default to string[], so that type must be
                // kept.
                defaultItems.Add("roles", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = new string[]{ } });
                defaultItems.Add("tags", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = new string[] { } });
               
                
                // Devices

                defaultItems.Add("device1.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = null  });
                defaultItems.Add("device1.deviceDefinitionID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = ""});
                defaultItems.Add("device1.deviceMapperID", new UserTemplateItemBag { Visible = true, Required = true, DefaultValue = "" });
                defaultItems.Add("device1.deviceIMEI", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.devicePhoneNumber", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.deviceStaticIP", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.devicePassword", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.deviceOperatorCountry", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.deviceMobileNetworkID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.deviceAPN", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.deviceGprsUsername", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device1.deviceGprsPassword", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });

                
                defaultItems.Add("device2.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = null});
                defaultItems.Add("device2.deviceDefinitionID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = ""});
                defaultItems.Add("device2.deviceMapperID", new UserTemplateItemBag { Visible = true, Required = true, DefaultValue = "" });
                defaultItems.Add("device2.deviceIMEI", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.devicePhoneNumber", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.deviceStaticIP", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.devicePassword", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.deviceOperatorCountry", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.deviceMobileNetworkID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.deviceAPN", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.deviceGprsUsername", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device2.deviceGprsPassword", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });

                defaultItems.Add("device3.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = null});
                defaultItems.Add("device3.deviceDefinitionID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceMapperID", new UserTemplateItemBag { Visible = true, Required = true, DefaultValue = "" });
                defaultItems.Add("device3.deviceIMEI", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.devicePhoneNumber", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceStaticIP", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.devicePassword", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceOperatorCountry", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceMobileNetworkID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceAPN", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceGprsUsername", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });
                defaultItems.Add("device3.deviceGprsPassword", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });

                defaultItems.Add("trackRecorder.visible", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue=null});
                
				// markerColor is the only entry here with a non-empty text default.
				defaultItems.Add("markerColor", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "000000" });
                defaultItems.Add("markerIconID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = "" });

                defaultItems.Add("accumulators", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = null});
                defaultItems.Add("customFieldTemplateID", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue = null});
                defaultItems.Add("userImages", new UserTemplateItemBag { Visible = true, Required = false, DefaultValue ="" });


                return defaultItems;
            }
        }
        /// <summary>
        /// Returns false when Items has no roles entry; Items itself must be non-null. Otherwise
        /// the roles default value is read as GUID strings, each resolved to a template under the
        /// application template found for the session's ApplicationID, and access is granted only
        /// if the session holds _EditUsers on every resolved object.
        /// </summary>
        public bool HasEditUsersAccess(Privitix.Directory.Session session)
        {
            bool hasAccess = false;
            
            if (this.Items.ContainsKey("roles"))
            {
                var item = this.Items["roles"];
                // The cast needs DefaultValue to be a string[], as DefaultItems supplies; a null
                // default yields a null array, which the List constructor rejects with
                // ArgumentNullException.
                var list = new List<string>((string[])(item.DefaultValue));
                var tm = new TemplateManager();
                // This template's ID scopes every role GUID lookup below.
                var tbParent = tm.GetTemplateByObject(session.ApplicationID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                // Get all roles
                var iConvertedList = list.ConvertAll(s =>
                {
                    // new Guid throws FormatException for a string that is not a GUID, ending the
                    // check with an exception rather than false.
                    var guid = new System.Guid(s);
                    var t = tm.GetTemplateByGuid(guid, tbParent.ID);
                    // A role GUID with no template under the parent maps to 0.
                    return t != null ? t.ObjectID : 0;
                });
                // IDs of 0 count as passing, so unresolved roles never deny access. Example: roles
                // resolving to [7, 0] grant access only if _EditUsers holds for 7. An empty roles
                // array makes TrueForAll return true, so access is granted.
                hasAccess = iConvertedList.TrueForAll(i => i > 0 ? session.CheckApplicationPrivilege("_EditUsers", i) : true);
            }

            return hasAccess;
        }

	  #region IBORepresentation Members

	  /// <summary>
	  /// Fixed text for what this bag represents; virtual so a derived bag can replace it.
	  /// </summary>
	  public virtual string Description
	  {
		get
		{
		  return "User template";
		}
	  }

	  /// <summary>
	  /// Links the bag to the UserTemplate business object type for IBORepresentation users.
	  /// </summary>
	  public virtual Type RepresentingBOType
	  {
		get
		{
		  return typeof(UserTemplate);
		}
	  }

	  #endregion
	}
}
