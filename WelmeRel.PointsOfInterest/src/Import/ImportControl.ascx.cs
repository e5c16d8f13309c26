/*
 * Web control behind the point import page. The user uploads a CSV or KML file and picks an
 * existing category or names a new one. btnImport_Click then parses the file, saves each point
 * through POIManager.SaveBag inside one transaction, and reports counts in a status panel found
 * among its ancestors. ApplicationID sets the mode, with 0 meaning site administration, and it
 * decides which categories are listed, which application owns a new category, and the lazily
 * cached BO type and template GUID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Templating;
using Privitix.Web.UI;

namespace WelmeRel.PointsOfInterest.Import
{
	public class ImportControl : UserControlBase
    {
		#region Members

		protected FileUpload fuFile;
		protected DropDownList ddlCategory;
		protected TextBox tbNewCategory;
		protected Button btnImport;

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private int m_iApplicationID = 0;
        private bool m_bUpdateSession = false;
		/// <summary>
		/// Both caches stay null until first read, and the getters below fill each of them once per
		/// control instance.
		/// </summary>
		private string _strBOTypeOfCurrentApplication = null;
		private string _strApplicationGuid = null;
		private WelmeRel.Import.ImportRefWriter _refWriter = null;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the ID of the application. 0 for back-end (site administration).
		/// Required to set category ID.
		/// </summary>
		public int ApplicationID
		{
			get
			{
				return m_iApplicationID;
			}
			set
			{
				m_iApplicationID  = value;
			}
		}

		/// <summary>
		/// Gets or sets a value determining of the session should be refreshed in the database if a new category is created.
		/// This prevents the current user from editing locations. Default value is false.
		/// </summary>
		public bool UpdateSession
		{
			get
			{
                return m_bUpdateSession;
            }
            set
            {
                m_bUpdateSession = value;
            }
		}

		/// <summary>
		/// Gets the classname the current BO type (where this plugin is loaded).
		/// </summary>
		public string BOTypeOfCurrentApplication
		{
			get
			{
				if(_strBOTypeOfCurrentApplication == null)
				{
					// Site administration has no application record to load, so a fixed
					// site-administration type name is used.
					if(this.ApplicationID > 0)
					{
						Privitix.Directory.Application app = new Privitix.Directory.Application();
						app.LoadByID(this.ApplicationID);

						_strBOTypeOfCurrentApplication = app.BOType;
					}
					else
					{
						_strBOTypeOfCurrentApplication = "WelmeRel.SiteAdminApplication.SiteAdminApplication";
					}
				}

				return _strBOTypeOfCurrentApplication;
			}
		}

		/// <summary>
		/// Gets the Template GUID of the current application.
		/// </summary>
		public string CurrentApplicationGuid
		{
			get
			{
				if (_strApplicationGuid == null)
                {
					// Site administration gets an empty GUID. Any other application must have a
					// template or this getter throws, and during an import that exception reaches
					// btnImport_Click's catch and shows as an error status.
					if(this.BOTypeOfCurrentApplication == "WelmeRel.SiteAdminApplication.SiteAdminApplication")
					{
						_strApplicationGuid = "";
					}
					else
					{
						TemplateManager templateManager = new TemplateManager();
						TemplateBag template = templateManager.GetTemplateByObject(this.ApplicationID, this.BOTypeOfCurrentApplication);
						if (template != null)
                        {
							_strApplicationGuid = template.TemplateGuid.ToString();
						}
						else
                        {
							throw new Exception("Template of current application not found.");
                        }
					}
                }

				return _strApplicationGuid;
            }
		}

		#endregion

		#region Methods

		protected override void Page_Load(object sender, EventArgs e)
		{
			base.Page_Load(sender, e);

			//Load categories every time. Do not load based on viewstate. It fails
			//if the user creates a new category.
			this.m_LoadCategories(false);
		}

		private void m_LoadCategories(bool bForce)
		{
			// Page_Load passes false, so the list is rebuilt only when nothing is selected, such
			// as while it is still empty. The import handler passes true to force a rebuild.
			if(bForce || ddlCategory.SelectedIndex == -1)
			{
				ddlCategory.Items.Clear();
				// The value "0" marks the choice to create a new category named in tbNewCategory.
				ddlCategory.Items.Add(new ListItem("New...", "0"));

				//Setup a temporary session.
				//We need to do this because we need to resolve all privileges.
				Privitix.Directory.Session locSession = new Privitix.Directory.Session();
				// The session copy carries the web context's application ID for
				// GetCategoriesBySession. In site administration all categories are read without
				// it.
				locSession.LoadByID(this.WebContext.Session.ID);
				locSession.ApplicationID = this.WebContext.Application.ID;

				LocationCategoryReader reader = new LocationCategoryReader();

				List<LocationCategoryBag> lstCats = new List<LocationCategoryBag>( (this.ApplicationID > 0 ? reader.GetCategoriesBySession(locSession) : reader.GetCategories()) );
				
				foreach(LocationCategoryBag category in lstCats)
				{
					//Exclude categories starting with _
					//Only list categories where EditableLocations is true (only applicable to sitelibrary, so skip check when application is > 0)
					if(!category.Name.StartsWith("_") && (this.ApplicationID == 0 || category.EditableLocations))
					{
						string name = (this.ApplicationID > 0 ? category.Name : category.Name + " (" + category.ApplicationName + ")");
						ddlCategory.Items.Add(new ListItem(name, category.ID.ToString()));
					}
				}
			}
		}

		protected void btnImport_Click(object sender, EventArgs e)
		{
			int iCategoryID = 0;

			try
			{
				//Validate
				string strExtension = Path.GetExtension(this.fuFile.PostedFile.FileName);

				if(!this.fuFile.HasFile)
				{
					throw new Exception("You need to select a file to import.");
				}
                
                if(!int.TryParse(ddlCategory.SelectedValue, out iCategoryID))
                {
					throw new Exception("You need to select a category.");
                }
                
                if(iCategoryID == 0 && string.IsNullOrEmpty(tbNewCategory.Text))
                {
					throw new Exception("You need to specify a category name.");
				}

				//Validate and determine parser
				IPointOfInterestParser parser = null;
				switch(strExtension)
				{
					case(".csv"):
						parser = new CsvParser();
						break;

					case(".kml"):
						parser = new KmlParser();
						break;

					default:
						throw new Exception("Invalid file type/extension. Expects CSV (*.csv) or KML (*.kml) files.");
				}
				
				//Import
				List<PointOfInterestBag> lstItems = parser.Parse(this.fuFile.PostedFile.InputStream);

                //Save
                int iPOICountNew = 0;
                int iPOICountUpdated = 0;
                POICustomFieldManager poicfm = null;

                LocationCategoryWriter categoryWriter = new LocationCategoryWriter();
                bool bNewCategory = (iCategoryID == 0);

                using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
                {
                    // A new category gets tolerance 100 and no address options, and it belongs to
                    // ApplicationID or, in site administration, to the session's application. Only
                    // an existing category with a custom-field template creates poicfm, so custom
                    // fields are dropped when importing into a new category.
                    if (iCategoryID == 0)
                    {
                        categoryWriter.Name = this.tbNewCategory.Text;
                        categoryWriter.ApplicationID = this.ApplicationID > 0 ? this.ApplicationID : this.WebContext.Session.ApplicationID;
                        categoryWriter.GeocodingTolerance = 100;
                        categoryWriter.GeocodingAddressOptions = LocationCategoryWriter.AddressOptions.None;
                        categoryWriter.Update();

                        iCategoryID = categoryWriter.ID;
                    }
                    else
                    {
                        categoryWriter.LoadByID(iCategoryID);

                        if(categoryWriter.CustomFieldTemplateID > 0)
                        {
                            poicfm = new POICustomFieldManager(categoryWriter.ApplicationID);
                            poicfm.LoadTemplate(categoryWriter.CustomFieldTemplateID);
                        }
                    }

                    WelmeRel.Import.ImportRefReader refReader = new WelmeRel.Import.ImportRefReader();
                    LocationReader locReader = new LocationReader();

                    foreach (PointOfInterestBag item in lstItems)
                    {
                        int iCatID = iCategoryID;
                        // Only a null GUID falls back to the current application. Every KML item
                        // and every CSV file without an ApplicationGuid column use that fallback,
                        // while an empty string from CSV is kept.
                        string strItemAppGuid = item.ApplicationGuid ?? CurrentApplicationGuid;
                        long save = POIManager.SaveBag(poicfm, refReader, locReader, item, iCatID, strItemAppGuid);

						// SaveBag returns the existing location ID on an update and 0 for a new
						// location, and that value picks the counter.
						if (save > 0)
						{
							iPOICountUpdated++;
						}
						else
						{
							iPOICountNew++;
						}
					}

                    // Commit is reached only after every item has saved. Any exception jumps to
                    // the catch below without reaching it.
                    transaction.Commit();
                }

                // The success message is set before the privilege work, so an exception there
                // replaces it with an error status even though the import was already committed.
                SetStatus(string.Format("Import completed. Imported {0} new location(s), updated {1} location(s).", iPOICountNew, iPOICountUpdated), "success");
				
				//Inform user if action resulted in new or updated points
				if(iPOICountUpdated + iPOICountNew > 0)
				{
					if (bNewCategory && this.ApplicationID > 0 && this.UpdateSession)
					{
						//Check if current session has privileges/role Location - Add, Location Category - Edit, Location Category - Read
						List<Privilege> lstAppPrivileges = new List<Privilege>(this.WebContext.Session.GetApplicationPrivileges());

						// Each privilege is looked up by name among the session's application
						// privileges. Restrictions are added only when all three have an ID above
						// 0.
						Privilege privForLocationAdd = lstAppPrivileges.Find(delegate(Privilege p) { return p.Name == "_EditLocation"; });
                        Privilege privForLocCatEdit = lstAppPrivileges.Find(delegate(Privilege p) { return p.Name == "_EditLocationCategory"; });
						Privilege privForLocationCatRead = lstAppPrivileges.Find(delegate(Privilege p) { return p.Name == "_ReadLocationCategory"; });
						
						if (privForLocationAdd.ID > 0 && privForLocCatEdit.ID > 0 && privForLocationCatRead.ID > 0)
						{
							LocationCategoryBag locCatBag = new LocationCategoryBag(categoryWriter.ID, categoryWriter.Name, categoryWriter.MinZoom,
								categoryWriter.MaxZoom, categoryWriter.IconSrc, categoryWriter.IconSrcActive, categoryWriter.ApplicationID, categoryWriter.GeocodingTolerance,
								(int)categoryWriter.GeocodingAddressOptions, categoryWriter.CustomFieldTemplateID);

							PrivilegeManager privMan = new PrivilegeManager();
							List<RoleTag> lstRoleTags = new List<RoleTag>(privMan.GetRoles(this.ApplicationID, this.WebContext.Session.UserID));
							List<string> lstTags = lstRoleTags.ConvertAll(new Converter<RoleTag, string>(delegate(RoleTag rt) { return rt.Name; }));

							// Each call walks every role the current user holds in this
							// application and restricts the privilege to the new category in those
							// roles that contain it.
							m_SetupPrivilege(lstTags, privForLocationAdd, locCatBag);
							m_SetupPrivilege(lstTags, privForLocCatEdit, locCatBag);
							m_SetupPrivilege(lstTags, privForLocationCatRead, locCatBag);

							AuthenticationManager.RemoveSession(this.WebContext.Session.ID);
						}
					}

					// The cache is cleared whenever at least one point was saved, in either mode.
					this.ResetPOICache();
				}
            }
			catch(Exception ex)
			{
				m_nlog.ErrorException(ex.Message, ex);
				this.SetStatus(string.Format("An error occurred: {0}", ex.Message), "error");
			}

			try
			{
				// This runs after success or failure. The forced reload shows a newly created
				// category, and the selection falls back to "New..." when no category was created,
				// because iCategoryID is then still 0. Errors here, such as a value missing from
				// the list, are ignored.
				this.m_LoadCategories(true);
				ddlCategory.SelectedValue = iCategoryID.ToString();
				tbNewCategory.Text = "";
			}
			catch(Exception)
			{
			}
		}

		private void m_SetupPrivilege(List<string> lstTags, Privilege p, LocationCategoryBag locCatBag)
		{
			// One RoleTagWriter is loaded per role name, and only roles that contain the privilege
			// are written back.
			foreach (string strTag in lstTags)
			{
				RoleTagWriter rtWriter = new RoleTagWriter();
				rtWriter.LoadByName(strTag, this.ApplicationID);

				if (rtWriter.Contains(p))
				{
					rtWriter.AddAccessRestriction(p, locCatBag);
					rtWriter.Update();
				}
			}
		}

		private void SetStatus(string strMessage, string strType)
        {
            Panel pnl = null;
            // Looks for PanelStatus on the fourth ancestor when that many parents exist, otherwise
            // on the direct parent. Nothing is shown when no panel is found.
            if(this.Parent != null && (this.Parent.Parent != null && (this.Parent.Parent.Parent != null && this.Parent.Parent.Parent.Parent != null)))
            {
				pnl = this.Parent.Parent.Parent.Parent.FindControl("PanelStatus") as Panel;
			}
            else
            {
                pnl = this.Parent.FindControl("PanelStatus") as Panel;
            }

            if (pnl != null)
            {
                Label lbl = pnl.FindControl("LabelStatus") as Label;
                lbl.Text = strMessage;
                // The type, "success" or "error", becomes the panel's CSS class.
                pnl.CssClass = strType;
                pnl.Visible = true;
            }
        }

        private void ResetPOICache()
        {
			POICache.ClearSingleton();
        }

        #endregion
    }
}
