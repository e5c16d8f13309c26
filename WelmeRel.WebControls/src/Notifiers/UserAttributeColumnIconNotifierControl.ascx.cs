/*
 * Edits a notifier that shows an icon in a user attribute column. FromNotifier fills the header
 * text box and the two icon drop-down lists from a stored UserAttributeColumnIconNotifier, and
 * ToNotifier reads them back. BindDropDownLists must fill the lists before a stored value can be
 * selected, and the selected item's value, such as an image path, is what gets saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using NLog;
using Privitix.DAO;
using Privitix.Text;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.UserAttribute;
using Privitix.Web.UI;

namespace WelmeRel.WebControls.Notifiers
{
	public partial class UserAttributeColumnIconNotifierControl : Privitix.Web.UI.UserControlBase, INotifierControl
	{
		/// <summary>
		/// Fields loaded by LoadByID are kept, except Header, StartValue, EndValue, Name and
		/// ApplicationID, which are always overwritten from the form. An ID of 0 or less yields a
		/// fresh notifier.
		/// </summary>
		public Notifier ToNotifier(int iNotifierID)
		{
			UserAttributeColumnIconNotifier t_Notifier = new UserAttributeColumnIconNotifier();

			// Load from DB if this is not a new notifier...
			if (iNotifierID > 0)
				t_Notifier.LoadByID(iNotifierID);

			t_Notifier.Header = tbHeader.Text;
			t_Notifier.StartValue = ddlStartValue.SelectedValue;
			t_Notifier.EndValue = ddlEndValue.SelectedValue;
			t_Notifier.Name = "User attribute column icon notifier";
			t_Notifier.ApplicationID = WebContext.Application.ID;

			return t_Notifier;
		}

		public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
		{
			// The as-cast yields null both for a null notifier and for any other notifier type.
			// Either case only logs a warning and leaves the controls unchanged.
			UserAttributeColumnIconNotifier t_Notifier = notifier as UserAttributeColumnIconNotifier;

			if (t_Notifier != null)
			{
				lblNotifierTypeName.Text = Lang.Server[t_Notifier.NotifierTypeName];
				lblHeader.Text = Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_HEADER"];
				lblStartValue.Text = Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_ON"];
				lblEndValue.Text = Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_OFF"];				

				tbHeader.Text = t_Notifier.Header;

				BindDropDownLists();

				// If the stored value is not among the icons, FindByValue returns null, IndexOf
				// gives -1, and setting SelectedIndex to -1 clears the selection instead of
				// throwing.
				ddlStartValue.SelectedIndex = ddlStartValue.Items.IndexOf(ddlStartValue.Items.FindByValue(t_Notifier.StartValue));
				ddlEndValue.SelectedIndex = ddlEndValue.Items.IndexOf(ddlEndValue.Items.FindByValue(t_Notifier.EndValue));
			}
			else
				m_nlog.Warn("Notifier {0} was not of expected UserAttributeColumnIconNotifier kind", notifier);
		}

		private void BindDropDownLists()
		{
			ddlStartValue.Items.Clear();
			// Each list gets its own ListItem instances from a separate GetIcons call, because a
			// ListItem carries its own Selected flag and sharing one would tie the two selections
			// together.
			ddlStartValue.Items.AddRange(GetIcons());

			ddlEndValue.Items.Clear();
			ddlEndValue.Items.AddRange(GetIcons());
		}

		private ListItem[] GetIcons()
		{
			List<ListItem> t_ListItem = new List<ListItem>();
			t_ListItem.Add(new ListItem("-", ""));
			t_ListItem.Add(new ListItem(Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_RED"], "images/icons/notifier_icon_red.png"));
			t_ListItem.Add(new ListItem(Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_GREEN"], "images/icons/notifier_icon_green.png"));
			t_ListItem.Add(new ListItem(Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_BLUE"], "images/icons/notifier_icon_blue.png"));
			t_ListItem.Add(new ListItem(Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_ORANGE"], "images/icons/notifier_icon_orange.png"));
			t_ListItem.Add(new ListItem(Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_PURPLE"], "images/icons/notifier_icon_purple.png"));
			t_ListItem.Add(new ListItem(Lang.Server["NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_GRAY"], "images/icons/notifier_icon_gray.png"));

			return t_ListItem.ToArray();
		}

		private Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}
