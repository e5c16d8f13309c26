using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using WelmeRel; 
using Privitix.Directory;
using Privitix.Web.UI;

using NLog; 

namespace WelmeRel.WebControls 
{
	/// <summary>
	/// Shows the visible settings of one settings namespace in a dynamically loaded list control
	/// and writes the edited values back to that namespace.
	/// </summary>
	public class SiteSettingsListByNamespaceControl : UserControlBase
	{
		protected Panel ErrorMessagePanel;
		protected Label LabelErrorMessage;
		protected Panel StatusMessagePanel;
		protected Label LabelStatusMessage;
		protected HiddenField HiddenFieldSettingsNamespace;
		protected PlaceHolder PlaceHolderSettingsListControl1;
		protected Button ButtonSaveSettings;

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// This runs on every request, postbacks included, so the list control exists in the
		/// placeholder by the time the save click handler looks for it.
		/// </summary>
		protected override void Page_Load(object sender, EventArgs e)
		{
			// Add settings control for user's settings namespace
			SiteSettings settings = new SiteSettings();
			settings.LoadByNamespace(this.Namespace);
			
			// Create a new list of settings with only the visible values
			List<SettingsItem> listSettings = new List<SettingsItem>(); 
			// Hidden settings never reach the list control, so the save handler can never write
			// them.
			foreach (Privitix.Directory.SettingsItem item in settings)
			{
				if (item.Visible)
				{
					// Add setting to list
					listSettings.Add(item); 
				}
			}

			string controlPath = "~/WebControls/SettingsListControl.ascx";
			SettingsListControl c1 = base.LoadControl(controlPath) as SettingsListControl;
			// The child ID comes from the namespace, so "Foo" gives "Foo1". It stays the same
			// across postbacks, which lets the posted values map back to the same control.
			c1.ID = this.Namespace + "1";
			c1.ListName = this.Namespace;
			c1.SettingsItems = listSettings;
			this.PlaceHolderSettingsListControl1.Controls.Add(c1);

			// Trigger inherited 
			base.Page_Load(sender, e);
		}

		protected void ButtonSaveSettings_Click(object sender, EventArgs e)
		{
			bool bErrorOccurred = false; 
			string strDisplayError = ""; 

			try
			{
				SettingsListControl c = null; 

				if (PlaceHolderSettingsListControl1.Controls.Count > 0)
				{
					// Only the first child of the placeholder is read. Anything that is not a
					// SettingsListControl leaves c null and skips saving.
					c = PlaceHolderSettingsListControl1.Controls[0] as SettingsListControl; 
					if (c != null)
					{
						// Check if all settings value have valid values
						if (!c.CheckAllSettingsValid())
						{
							bErrorOccurred = true; 
							strDisplayError = "Some settings did not have valid values. Please check input fields and correct the indicated settings.";
						}
					}
				}

				if ((!bErrorOccurred) && (c != null))
				{
					// We dont need to save message, if an error has occured. 
					// Save settings
					SiteSettings settings = new SiteSettings();
					// Settings are reloaded from storage, so keys missing from the list keep their
					// stored values. Only the items in the list are overwritten.
					settings.LoadByNamespace(this.Namespace);

					// Get values for setting controls
					foreach (Privitix.Directory.SettingsItem i in c.SettingsItems)
					{
						settings.SetValue(i.key, i.value);
					}

					// Save back to database
					settings.Update();
				}
			}
			catch (Exception ex)
			{
				bErrorOccurred = true; 
				m_nlog.ErrorException(ex.GetType().ToString(), ex); 

				strDisplayError = String.Format("Error when saving settings: {0}", ex); 
				m_nlog.Error(strDisplayError); 
			}

			if (bErrorOccurred)
			{
				// Assign error label text
				this.LabelErrorMessage.Text = HttpUtility.HtmlEncode(strDisplayError); 
				// Diplay saving error message
				ErrorMessagePanel.Visible = true; 
			}
			else
			{
				// Assign error label text
				LabelStatusMessage.Text = "Saved settings successfully!"; 

				// Diplay saving ok message
				StatusMessagePanel.Visible = true; 
			}
		}

		/// <summary>
		/// The settings namespace. For example, WelmeRel.Server.SmsProxyControl
		/// </summary>
		/// <value>The namespace.</value>
		public String Namespace
		{
			get
			{
				// ViewState is read first. The hidden field is the fallback when ViewState has no
				// entry for the namespace.
				string settingsNamespace = this.ViewState["SettingsNamespace"] as string;
				if (settingsNamespace == null)
				{
					return this.HiddenFieldSettingsNamespace.Value;
				}
				return settingsNamespace;
			}
			set
			{
				// The setter writes to both stores so that either read path returns the same
				// namespace.
				this.ViewState["SettingsNamespace"] = value;
				this.HiddenFieldSettingsNamespace.Value = value;
			}
		} // End of property Namespace
	}
}
