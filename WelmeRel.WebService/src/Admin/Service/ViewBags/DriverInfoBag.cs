/*
 * Holds a driver's ID and default vehicle details as a serializable view bag, plus a flag computed
 * from the templating store on every read. Empty builds a fresh blank instance per call.
 */
using System;

using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Admin.Service.ViewBags
{
	[Serialize]
	public class DriverInfoBag : ViewBag
	{
		private string driverID;
		private int defaultVehicleID;
		private string defaultVehicleName;
		private DateTime defaultVehicleChangeDate;

		public DriverInfoBag() { }

		[Serialize]
		[Privitix.Validation.Client.Required(true)]
		public string DriverID
		{
			get { return this.driverID; }
			set { this.driverID = value; }
		}

		[Privitix.Validation.Client.Required(true)]
		[Serialize]
		public int DefaultVehicleID
		{
			get { return this.defaultVehicleID; }
			set { this.defaultVehicleID = value; }
		}

		[Serialize]
		public string DefaultVehicleName
		{
			get { return this.defaultVehicleName; }
			set { this.defaultVehicleName = value; }
		}

		[Serialize]
		public DateTime DefaultVehicleChangeDate
		{
			get { return this.defaultVehicleChangeDate; }
			set { this.defaultVehicleChangeDate = value; }
		}

		/// <summary>
		/// Each read creates a TemplateManager and looks up the driver rule template for the
		/// current session's application; the result is true only if a template is found with an ID
		/// above zero. Values assigned through the setter are discarded.
		/// </summary>
		[Serialize]
		public bool HasDefaultDriverRule
		{
			get
			{
				Privitix.Templating.TemplateManager tempManager = new Privitix.Templating.TemplateManager();
				Privitix.Templating.TemplateBag TemplateBag = tempManager.GetTemplateByGuidAndParent(Privitix.Templating.TemplateLib.EventRules.DriverRule_001.ObjectGuid, Privitix.Directory.Session.CurrentSession.ApplicationID);

				return (TemplateBag != null && TemplateBag.ID > 0);
			}
			set { }
		}

		/// <summary>
		/// Blank defaults are empty strings, vehicle ID 0, and today's UTC date at midnight, so a
		/// read at 23:30 UTC gives that day at 00:00.
		/// </summary>
		public static DriverInfoBag Empty
		{
			get
			{
				DriverInfoBag db = new DriverInfoBag
				{
					DriverID = string.Empty,
					DefaultVehicleID = 0,
					DefaultVehicleName = string.Empty,
					DefaultVehicleChangeDate = DateTime.UtcNow.Date
				};
				return db;
			}
		}
	}
}
