/*
 * Edits a FlagNotifier, which holds only an operation ID chosen from a dropdown of every operation
 * that FlagNotifierOperationReader returns. FromNotifier fills the labels, binds the dropdown and
 * selects the stored operation, and ToNotifier reads the selected value back.
 */
using NLog;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.DAO;
using Privitix.Text;
using Privitix.Web.UI;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Flag;

namespace WelmeRel.WebControls.Notifiers
{
	public class FlagNotifierControl : UserControlBase, INotifierControl
	{
		protected Label lblNotifierTypeName;
		protected Label lblOperationID;
		protected DropDownList ddlOperationID;
		protected Label lblError;

		public Notifier ToNotifier(int iNotifierID)
		{
			FlagNotifier notifier = new FlagNotifier ();
			// An ID above zero loads the stored record first.
			if (iNotifierID > 0)
			{
				notifier.LoadByID(iNotifierID);
			}

			int iOperationID = -1;
			// Choosing the blank first item makes TryParse fail, and TryParse then sets
			// iOperationID to 0. So 0, not -1, is stored.
			Int32.TryParse(ddlOperationID.SelectedValue, out iOperationID);

			notifier.OperationID = iOperationID;
			notifier.Name = "Flag notifier";
			notifier.ApplicationID = WebContext.Application.ID;

			return notifier;
		}


		public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
		{
			FlagNotifier flagNotifier = notifier as FlagNotifier;
			if (flagNotifier != null)
			{
				lblNotifierTypeName.Text = Lang.Server[notifier.NotifierTypeName];
				lblOperationID.Text = Lang.Server["NOTIFIER_FLAG_OPERATION"];

				BindDropDownList();
				// When no item has the stored ID, FindByValue gives null and IndexOf returns -1,
				// which clears the selection.
				ddlOperationID.SelectedIndex = ddlOperationID.Items.IndexOf(ddlOperationID.Items.FindByValue(flagNotifier.OperationID.ToString()));
			}
			else
			{
				this.m_nlog.Warn("Notifier {0} was not of expected FlagNotifier kind", notifier);
			}
		}

		private void BindDropDownList()
		{
			ddlOperationID.Items.Clear(); 
			// The blank first entry lets the user choose no operation.
			ddlOperationID.Items.Add(""); 
			FlagNotifierOperationReader reader = new FlagNotifierOperationReader();
			foreach (FlagNotifierOperationBag operation in reader.GetAll())
			{
				ddlOperationID.Items.Add(new ListItem(operation.Name, operation.OperationID.ToString()));
			}
		}

		NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
