/*
 * Describes a driver's default vehicle for the page. It also reports whether the current
 * application already holds a template built from the default driver rule.
 */
using Privitix.Templating.TemplateLib;
using System;

using Privitix.Web;
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Templating;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.ViewBags
{
	[Serialize]
    public class DriverInfoBag : ViewBag
    {
		public DriverInfoBag()
        {
		}

		[Serialize, Required(true)]
		public string DriverID { get; set; }

		[Serialize, Required(true)]
		public int DefaultVehicleID { get; set; }

		[Serialize]
		public string DefaultVehicleName { get; set; }

		[Serialize]
		public DateTime DefaultVehicleChangeDate { get; set; }

		/// <summary>
		/// Computed on each read: a new TemplateManager looks up the template whose GUID comes from
		/// the DriverRule_001 library reference and whose parent is the current session's
		/// application. The result is true only when a template is found with a positive ID.
		/// </summary>
		[Serialize]
		public bool HasDefaultDriverRule
		{
			get
			{
				TemplateManager templateManager = new TemplateManager();

				TemplateBag template = default(TemplateBag);

				LibRef libRef = EventRules.DriverRule_001;
				template = templateManager.GetTemplateByGuidAndParent(libRef.ObjectGuid, Privitix.Directory.Session.CurrentSession.ApplicationID);

				return template != null && template.ID > 0;
			}
			set
			{
				// 100% need to have a setter method due to serialization. 
			}
		}

        public static DriverInfoBag Empty 
        {
            get 
            {
                DriverInfoBag bag = new DriverInfoBag();
                bag.DriverID = String.Empty;
				bag.DefaultVehicleID = 0;
				bag.DefaultVehicleName = String.Empty;
				// The change date is today's UTC date with no time part.
				bag.DefaultVehicleChangeDate = DateTime.UtcNow.Date;
                return bag;
            }
        }
    }
}
