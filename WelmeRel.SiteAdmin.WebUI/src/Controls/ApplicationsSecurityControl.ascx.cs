/*
 * Edits the Active Directory switch and domain name, which are stored as site settings in the
 * server namespace. OnLoaded reads both on the first request, and ButtonSave_Click validates them
 * and writes them back. Each access loads a fresh SiteSettings object rather than sharing one. The
 * domain text box is enabled only while the checkbox is ticked, and status messages appear in
 * PanelStatus.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	public class ApplicationsSecurityControl : Privitix.Web.UI.UserControlBase, Privitix.Web.UI.ILayoutContent
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		protected Panel PanelStatus;
		protected Label LabelStatus;
		protected CheckBox checkBoxEnableActiveDirectory;
		protected TextBox txtDomainName;
		protected Label labelDomainNameError;
		protected Button ButtonSave;

		#region ILayoutContent Members

		/// <summary>
		/// On postback the checkbox keeps its posted state, so only the text box's enabled state is
		/// recomputed; the domain is read only when the feature is on.
		/// </summary>
		public void OnLoaded(bool bIsPostBack)
		{
			if (!bIsPostBack)
			{
				this.checkBoxEnableActiveDirectory.Checked = m_IsActiveDirectoryEnabled();
				if (this.checkBoxEnableActiveDirectory.Checked)
					this.txtDomainName.Text = m_GetDomainName();
			}
            this.txtDomainName.Enabled = this.checkBoxEnableActiveDirectory.Checked;
		}

		#endregion

		/// <summary>
		/// A missing setting counts as disabled; a stored value is converted through its string
		/// form, so "True" gives true.
		/// </summary>
		private bool m_IsActiveDirectoryEnabled()
		{
			Privitix.Directory.SiteSettings settings = new Privitix.Directory.SiteSettings();
			settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);

			var value = settings.GetValue("IsActiveDirectoryEnabled", typeof(bool));

			if (value != null)
				return bool.Parse(value.ToString());

			return false;
		}
		private string m_GetDomainName()
		{
			Privitix.Directory.SiteSettings settings = new Privitix.Directory.SiteSettings();
			settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
			return settings.GetValue("DomainName").ToString();
		}
		protected void ButtonSave_Click(object sender, EventArgs e)
		{
			this.labelDomainNameError.Text = string.Empty;
			// Re-syncs the text box with the checkbox as it was posted, before validation runs.
			this.txtDomainName.Enabled = this.checkBoxEnableActiveDirectory.Checked;
			// Blocks saving when the feature is on but the domain is empty; nothing is written in
			// that case.
			if (this.checkBoxEnableActiveDirectory.Checked && string.IsNullOrEmpty(this.txtDomainName.Text))
			{
				this.labelDomainNameError.Text = "You must enter a domain name";
			}
			else
			{
				try
				{
					Privitix.Directory.SiteSettings settings = new Privitix.Directory.SiteSettings();
					settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);

					settings.SetValue("IsActiveDirectoryEnabled", this.checkBoxEnableActiveDirectory.Checked);
					// A disabled setup stores an empty domain.
					settings.SetValue("DomainName", (this.checkBoxEnableActiveDirectory.Checked) ? this.txtDomainName.Text : "");

					// Runs only after both values are set, so they are written together.
					settings.Update();

					TriggerSuccess("Active Directory is saved successfully.");
				}
				catch (Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().ToString(), ex);
					m_nlog.Error(ex.ToString());
					TriggerError("Failed to save Active Directory.");
				}
			}
		}
		/// <summary>
		/// Shows the message in the status panel, applies the given CSS class and makes the panel
		/// visible.
		/// </summary>
		protected override void DisplayMessage(string strMessage, string strCssClass)
		{
			this.LabelStatus.Text = strMessage;
			this.PanelStatus.CssClass = strCssClass;
			this.PanelStatus.Visible = true;
		}
	}
}
