/*
 * Installs or upgrades the icon library, running steps chosen by comparing the previously
 * installed version with fixed thresholds. The first steps collect category names into three
 * lists: all categories to install, those whose icons rotate, and those whose icons are anchored
 * at their centre. Each listed category is then saved, and every image in its folder becomes an
 * icon. Later steps refresh category templates, remove empty categories whose name is also used by
 * a category that has icons, and subscribe roles holding the icon privileges to category update
 * events. Install and Upgrade run the same method.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using System.Drawing;
using Privitix.Templating;
using NLog;

namespace WelmeRel.IconLibrary
{
	/// <summary>
	/// Summary description for Activator.
	/// </summary>
	[Loadable(Installable = true)]
	public class IconLibraryActivator : ILoadable
	{
        private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        const string ICON_CAT_BASIC_ICONS_COLORED       = "Basic_Icons_Colored";
        const string ICON_CAT_BASIC_ICONS_TRANSPARENT   = "Basic_Icons_Transparent";
        const string ICON_CAT_BASIC_VEHICLE_ICONS       = "Basic_Vehicle_Icons";
        const string ICON_CAT_BASIC_VEHICLE_ICONS_SMALL = "Basic_Vehicle_Icons_Small";
        const string ICON_CAT_EVENTS                    = "Events";

        /// <summary>
        /// Nothing runs at load time; all work happens in Install and Upgrade.
        /// </summary>
        public void Load(LoadableType loadableType)
 		{
		}
        
        public void Install(LoadableType loadableType)
		{
			m_InstallAndUpgrade(loadableType);
		}

        public void Upgrade(LoadableType loadableType)
        {
            m_InstallAndUpgrade(loadableType);
        }

        private void m_InstallAndUpgrade(LoadableType loadableType)
        {
            List<string> lstCategories = new List<string>();
            List<string> lstVehicleIconCategories = new List<string>();
            List<string> lstCenteredCategories = new List<string>();

            // Root from which template GUIDs for categories and icons are derived, so the same
            // names give the same base on every run.
            Guid baseGuid = new Guid("{7CF1861A-7895-4B9A-8832-F9D62873C0BC}");

            if (new System.Version(loadableType.OldVersion) == new System.Version("0.0.0.0"))
			{
				//Privileges
				PrivilegeManager privMgr = new PrivilegeManager();

				privMgr.Save(new Privilege("_EditIconCategory", "Allows editing of the specified category", "IconLibrary", true, new string[] { "_Administrator" }, typeof(IconCategoryReader), PrivilegeKind.Allow), "WelmeRel.VehicleTracker.VehicleTrackerApplication", new Guid("{6D0775B5-9A25-470C-AB8C-8697FBC39FBE}"));
                privMgr.Save(new Privilege("_UseIconCategory", "Allows view of the specified category", "IconLibrary", true, new string[] { "_Administrator", "_Operator" }, typeof(IconCategoryReader), PrivilegeKind.Allow), "WelmeRel.VehicleTracker.VehicleTrackerApplication", new Guid("{E3FAE3A8-08B6-4B50-B6A1-549962210FF1}"));
                
                //Categories
                lstCategories.Add(ICON_CAT_BASIC_ICONS_COLORED);
                lstCategories.Add(ICON_CAT_BASIC_ICONS_TRANSPARENT);

                lstCenteredCategories.Add(ICON_CAT_BASIC_ICONS_COLORED);
                lstCenteredCategories.Add(ICON_CAT_BASIC_ICONS_TRANSPARENT);
            }

            // A fresh install also satisfies this test, so it gets both vehicle categories as
            // well; an upgrade from 3.1.0.4192 or older gets only these two, which are both
            // rotatable and centred.
            if (new System.Version(loadableType.OldVersion) <= new System.Version("3.1.0.4192"))
            {
                //Privileges
                PrivilegeManager privMgr = new PrivilegeManager();

                privMgr.Save(new Privilege("_BatchEditUsers", "Allows use of batch edit users", "Admin", true, new string[] { "_Administrator" }), "WelmeRel.VehicleTracker.VehicleTrackerApplication", new Guid("{AA5A6F2F-4857-4CD9-90BE-AAA86A36B134}"));
                
                //Categories
                lstCategories.Add(ICON_CAT_BASIC_VEHICLE_ICONS);
                lstCategories.Add(ICON_CAT_BASIC_VEHICLE_ICONS_SMALL);

                lstVehicleIconCategories.Add(ICON_CAT_BASIC_VEHICLE_ICONS);
                lstVehicleIconCategories.Add(ICON_CAT_BASIC_VEHICLE_ICONS_SMALL);

                lstCenteredCategories.Add(ICON_CAT_BASIC_VEHICLE_ICONS);
                lstCenteredCategories.Add(ICON_CAT_BASIC_VEHICLE_ICONS_SMALL);
            }

            if (new System.Version(loadableType.OldVersion) <= new System.Version("4.0.0.41"))
            {
                lstCategories.Add(ICON_CAT_EVENTS);

                lstCenteredCategories.Add(ICON_CAT_EVENTS);
            }

			for (int i = 0; i < lstCategories.Count; i++)
			{
                m_nlog.Info("installing category : "+lstCategories[i]);
				//Basic Icons
				//Id the files exist in the folder it is installing...independent of current version
				bool bIsVehicle = false;
                bool bCentered = false;
				if (lstVehicleIconCategories.Contains(lstCategories[i]))
				{
					bIsVehicle = true;
				}
                if (lstCenteredCategories.Contains(lstCategories[i]))
                {
                    bCentered = true;
                }

				string tPicProp = "";
				// Underscores become spaces for the stored name, so "Basic_Vehicle_Icons" is saved
				// as "Basic Vehicle Icons", while the folder path and the icon GUID base keep the
				// underscore form.
				string strCategoryName = lstCategories[i].Replace("_", " ");



				//Saving Catagory Info
				IconCategoryWriter category = new IconCategoryWriter ();
                // LoadByName runs before the fields are set, so whatever it loads is overwritten
                // by the values below before saving, and the category ends up in application 0.
                category.LoadByName(strCategoryName, 0);
				category.ApplicationID = 0;
				category.Category_Name = strCategoryName;
				category.Category_Description = "Basic set of icons";
                category.SetTemplateGuid(TemplateManager.CreateGuid(baseGuid, strCategoryName));
				// The category must be saved before the icons, because each icon takes category.ID
				// as its category.
				category.Update();

				// Lists only the files directly in the category's folder under the installation
				// root; Directory.GetFiles throws if the folder does not exist.
				string[] filePaths = Directory.GetFiles(ServerConfiguration.InstallationRootAbsolutePath + "/IIS/IconLibrary/Icons/" + lstCategories[i] + "/");


				//Saving icons
                Guid currentBaseGUID = TemplateManager.CreateGuid(baseGuid, lstCategories[i]);

                for (int n = 0; n < filePaths.Length; n++)
                {

                    m_nlog.Info("installing icon " +n+ "/" + filePaths.Length);
                    int point_X = 0;
                    int point_Y = 0;
                    // A substring test on the whole path, tried in this order, so "a.jpg.png" is
                    // typed ".jpg"; any path without one of the three strings is skipped.
                    if (filePaths[n].Contains(".jpg")) tPicProp = ".jpg";
                    else if (filePaths[n].Contains(".png")) tPicProp = ".png";
                    else if (filePaths[n].Contains(".gif")) tPicProp = ".gif";
                    else
                    continue;
                    // Centred categories put the anchor at half the image size, rounded away from
                    // zero, so a 33 x 20 image gives offsets 17 and 10; other categories keep 0,
                    // 0.
                    if (bCentered)
                    {
                        Image picture = Image.FromFile(filePaths[n]);
                        double dWidth = picture.Width;
                        double dHeight = picture.Height;
                        point_X = (int)Math.Round((dWidth / 2), 0, MidpointRounding.AwayFromZero);
                        point_Y = (int)Math.Round((dHeight / 2), 0, MidpointRounding.AwayFromZero);
                    }


                    // Removing the folder prefix leaves the bare file name, for example "car.png",
                    // which is stored as the icon name.
                    string strIconName = filePaths[n].Replace(ServerConfiguration.InstallationRootAbsolutePath + "/IIS/IconLibrary/Icons/" + lstCategories[i] + "/", "");
                    // The icon GUID comes from the category's base GUID and the file name; the
                    // default Guid string loses its dashes here, leaving 32 hex digits with no
                    // file extension.
                    string strIconGUID = Privitix.Templating.TemplateManager.CreateGuid(currentBaseGUID, strIconName).ToString().Replace("-", "").Replace("{", "").Replace("}", "");

                    IconWriter icon = new IconWriter();
                    // The icon is looked up by that GUID before its fields are overwritten and
                    // saved.
                    icon.LoadByGuid(strIconGUID);
                    icon.IconCategoryID = category.ID;
                    icon.IconName = strIconName;
                    icon.IconGuid = strIconGUID;
                    icon.IconOffsetX = point_X;
                    icon.IconOffsetY = point_Y;
                    icon.File = System.IO.File.ReadAllBytes(filePaths[n]);
                    icon.FileType = tPicProp;
                    // Only the two vehicle categories produce rotatable icons.
                    icon.Rotatable = bIsVehicle;
                    icon.Update();
                    m_nlog.Info("Done installing icon " + n + "/" + filePaths.Length );
                }
                m_nlog.Info("Done installing category : " + lstCategories[i]);
			}

            // For old versions up to 4.0.0.1255, every category of application 0 and then of each
            // application listed by ApplicationReader is reloaded by name and its template
            // refreshed.
            if (new System.Version(loadableType.OldVersion) <= new System.Version("4.0.0.1255"))
            {
                List<IconCategoryBag> listOfCategories = new List<IconCategoryBag>(new IconCategoryReader().GetIconCategories(0));
                foreach (IconCategoryBag catBag in listOfCategories)
                {
                    IconCategoryWriter category = new IconCategoryWriter();
                    category.LoadByName(catBag.Name, catBag.ApplicationID);
                    category.UpdateTemplate();
                }

                foreach (ApplicationBag application in new List<ApplicationBag>(new ApplicationReader().GetAll(0, -1)))
                {
                    List<IconCategoryBag> listOfAppCategories = new List<IconCategoryBag>(new IconCategoryReader().GetIconCategories(application.ID));
                    foreach (IconCategoryBag catBag in listOfAppCategories)
                    {
                        IconCategoryWriter category = new IconCategoryWriter();
                        category.LoadByName(catBag.Name, catBag.ApplicationID);
                        category.UpdateTemplate();
                    }
                }
            }
            if (new System.Version(loadableType.OldVersion) <= new System.Version("4.0.0.3160"))
            {
                List<string> lstImportedCategoryNames = new List<string>();

                // First query: the names of categories that have at least one icon, one row per
                // name.
                foreach (System.Data.IDataReader reader in new upgradeReader().ExecuteQuery("SELECT c.category_name FROM iconlib_category c JOIN iconlib_icon i ON c.iconlib_category_id = i.iconlib_category_id GROUP BY c.category_name"))
                {
                    lstImportedCategoryNames.Add(DAOReaderBase.GetString(reader, "category_name"));
                }

                List<int> categoryIDsToRemove = new List<int>();

                // Second query: categories with no icon at all; any whose name is in the first
                // list is marked for removal, so when two "Events" rows exist and only one has
                // icons, the empty one is removed.
                foreach (System.Data.IDataReader reader in new upgradeReader().ExecuteQuery("SELECT c.iconlib_category_id, c.category_name FROM iconlib_category c LEFT JOIN iconlib_icon i ON c.iconlib_category_id = i.iconlib_category_id WHERE i.iconlib_category_id IS NULL"))
                {
                    if (lstImportedCategoryNames.Contains(DAOReaderBase.GetString(reader, "category_name")))
                    {
                        categoryIDsToRemove.Add(DAOReaderBase.GetInteger(reader, "iconlib_category_id"));
                    }
                }

                foreach (int i in categoryIDsToRemove)
                {
                    IconCategoryWriter category = new IconCategoryWriter();
                    category.LoadByID(i);
                    category.Remove();
                    // Update runs right after Remove, so the "Update" event carries the GUID that
                    // Remove signalled with "Removing".
                    category.Update();
                }
                List<IconCategoryBag> catList = new List<IconCategoryBag>(new IconCategoryReader().GetIconCategories(0));
                foreach (IconCategoryBag catBag in catList)
                {
                    // Only categories of application 0 get their template GUID rebuilt from the
                    // base GUID and the stored name, the same derivation used when they were
                    // installed.
                    if (catBag.ApplicationID == 0)
                    {
                        IconCategoryWriter category = new IconCategoryWriter();
                        category.LoadByName(catBag.Name, catBag.ApplicationID);
                        category.SetTemplateGuid(TemplateManager.CreateGuid(baseGuid, catBag.Name));
                        category.UpdateTemplate(true);
                    }
                }
            }
            // Fresh installs are excluded; upgrades from versions up to 4.0.0.3659 subscribe
            // existing roles that were set up before this step.
            if (new System.Version(loadableType.OldVersion) > new Version("0.0.0.0")
                && new System.Version(loadableType.OldVersion) <= new Version("4.0.0.3659"))
            {
                List<ApplicationBag> applications = new List<ApplicationBag>(new ApplicationReader().GetByBOType("WelmeRel.VehicleTracker.VehicleTrackerApplication"));
                foreach (ApplicationBag application in applications)
                {
                    List<RoleTag> roles = new List<RoleTag>(new RoleTagReader().GetByApplicationExcludingUsers(application.ID));
                    foreach (RoleTag role in roles)
                    {
                        // A role qualifies if it holds either icon privilege, checked with a
                        // Privilege built from the name alone; it is then subscribed to category
                        // "Update" events for that application.
                        if (role.Privileges.Contains(new Privilege("_EditIconCategory"))
                            || role.Privileges.Contains(new Privilege("_UseIconCategory")))
                        {
                            new ObjectEventManager().Subscribe(0, typeof(IconCategoryWriter), role.ID, role.RepresentingBOType, "Update", application.ID);
                        }
                    }
                }
            }
		}


		#region Upgrade

		/// <summary>
		/// Runs arbitrary SQL through the DAO base: ExecuteQuery stores the text, and the base's
		/// Execute reads it back through GetSqlCommand.
		/// </summary>
		private class upgradeReader : DAOReaderBase
		{
			private String m_strSQL;

			/// <summary>
			/// An iterator, so the SQL is stored and run only when the caller starts enumerating;
			/// each query above uses a new instance, so the stored text is not shared.
			/// </summary>
			public IEnumerable<System.Data.IDataReader> ExecuteQuery(String strSQL)
			{
				m_strSQL = strSQL;
				foreach (System.Data.IDataReader item in this.Execute())
				{
					yield return item;
				}
			}

			#region DAOReaderBase Members

			protected override string GetSqlCommand() { return m_strSQL; }
			#endregion
		}
		#endregion

		/// <summary>
		/// Returns a new empty list on each call.
		/// </summary>
		public List<Type> Dependencies
		{
			get
			{
				List<Type> lstDependencies = new List<Type>();
				return lstDependencies;
			}
		}
	}
}
