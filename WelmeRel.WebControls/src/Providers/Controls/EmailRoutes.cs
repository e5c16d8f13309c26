/*
 * Manages email route providers. It supplies the email-specific command builders for listing
 * types, selecting, saving, deleting and reordering providers, and turns each result row into an
 * EmailRouteProviderBag. It also builds the create and edit forms, each made of a base email form
 * that can hold a provider-specific details form. The create path initialises the form for a
 * chosen type; the edit path fills it from an existing bag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Nmea;
using WelmeRel.Online.Net;


using System.Data.SqlClient;


using WelmeRel;
using Privitix.Directory;

using WelmeRel.Online.Net.Command;
using WelmeRel.Online.Net.Providers;



namespace WelmeRel.WebControls.Providers.Controls {
	public class EmailRoutes : RouteProviderControlBase<EmailRouteProviderBag> {

		#region IProviderControl implementation

		protected override FRCMD GetProvidersTypesCommand() {
			// Limits the listed provider types to the email kind.
			return new GetProviderTypesCmdBuilder(ProviderKind.EmailProvider);
		}


		protected override FRCMD GetSelectProvidersCommand() {
			return new WelmeRel.Online.Net.Providers.Command.SelectEmailRouteProvidersCmdBuilder();
		}


		protected override FRCMD GetSaveProviderCommand(EmailRouteProviderBag pBag) {
			return new WelmeRel.Online.Net.Providers.Command.UpdateEmailRouteProviderCmdBuilder(pBag);
		}


		protected override FRCMD GetDeleteProviderCommand(int iProviderID) {
			return new WelmeRel.Online.Net.Providers.Command.DeleteEmailRouteProviderCmdBuilder(iProviderID);
		}



		protected override FRCMD GetMoveDownProviderCommand(int iProviderID) {
			// Moving down and moving up share one swap builder and differ only in the "MoveDown"
			// or "MoveUp" string passed with the provider ID.
			return new WelmeRel.Online.Net.Providers.Command.SwapEmailRouteProvidersCmdBuilder(iProviderID, "MoveDown");
		}

		protected override FRCMD GetMoveUpProviderCommand(int iProviderID) {
			return new WelmeRel.Online.Net.Providers.Command.SwapEmailRouteProvidersCmdBuilder(iProviderID, "MoveUp");
		}



		protected override EmailRouteProviderBag ConvertRowToProviderBag(FRROW frRow) {

			// Stays null when the row has no tags, so an untagged provider carries null rather
			// than an empty array.
			int[] arrApplicationTags = null;
			string strApplicationTags = frRow.GetField("ApplicationTags");

			// For example, "3;7;" splits into "3" and "7" and becomes {3, 7}; the trailing
			// separator leaves no empty entry. A non-numeric entry makes int.Parse throw a
			// FormatException.
			if (!String.IsNullOrEmpty(strApplicationTags))
				arrApplicationTags = Array.ConvertAll<string, int>(strApplicationTags.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries),
					delegate(string s) {
						return int.Parse(s);
					});

			// Stays null when the field is empty; ViewEmailAddressPatterns shows such a null as
			// "All".
			string[] arrEmailAddressPatterns = null;
			string strAppAddressPatterns = frRow.GetField("EmailAddressPatterns");

			if (!String.IsNullOrEmpty(strAppAddressPatterns))
				arrEmailAddressPatterns = strAppAddressPatterns.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);


			// The creation date is not read from the row and is filled with DateTime.MinValue. The
			// timeout argument comes from the CallTimeout column.
			return new EmailRouteProviderBag(new ProviderBag(GetRowIntegerValue(frRow, "ProviderID"),
															 frRow.GetField("BOType"),
															 frRow.GetField("Name"),
															 GetRowBooleanValue(frRow, "Enabled"),															 
															 GetRowIntegerValue(frRow, "TypeID"),
															 DateTime.MinValue,
															 frRow.GetField("Url"),
															 frRow.GetField("Username"),
															 frRow.GetField("Password"),
															 GetRowIntegerValue(frRow, "CallInterval"),
															 GetRowLongValue(frRow, "CustomLong"),
															 frRow.GetField("CustomString"),
															 GetRowIntegerValue(frRow, "CallTimeout"),	
															 frRow.GetField("RouteLabel"),
															 GetRowBooleanValue(frRow, "DefaultProvider"),
															 GetRowBooleanValue(frRow, "IsStarted")),
															 
															 GetRowIntegerValue(frRow, "ExecutionOrder"),
															 arrApplicationTags,
															 arrEmailAddressPatterns,
															 frRow.GetField("SmtpSender"),
															 frRow.GetField("SmtpHostname"),
															 GetRowIntegerValue(frRow, "SmtpPortNumber"),
															 frRow.GetField("SmtpUsername"),
															 frRow.GetField("SmtpPassword"),
															 GetRowBooleanValue(frRow, "SmtpSslEnabled"),
															 frRow.GetField("VirtualASCXFilePath"));

		}
		#endregion

		protected string ViewEmailAddressPatterns(string[] arrEmailAddressPatterns) {		

			string strAppAddressPatterns = string.Empty;
			
			if(arrEmailAddressPatterns != null)
				strAppAddressPatterns = string.Join("; ",arrEmailAddressPatterns);
			
			return string.IsNullOrEmpty(strAppAddressPatterns) ? "All" : strAppAddressPatterns;
		}



		protected override void AppendCreateProviderForm(int iTypeID, string strTypeName, string strVPathProviderDetails) {

			// Clearing first leaves only the newly built form in the panel.
			this.PanelEditProvider.Controls.Clear();

			//Load the base form for Email Provider parameters
			string strVPathBaseControl = ResolveUrl("BaseEmailProviderControl.ascx");
			

			// The base form's path is resolved relative to this control.
			BaseEmailProviderControl ctrlBaseProviderForm = (BaseEmailProviderControl)LoadProviderForm(strVPathBaseControl);

			int iProviderSelectedIndex = int.Parse(this.DropDownListProvider.SelectedValue);			

			ctrlBaseProviderForm.ID = strVPathProviderDetails;

			//Load the specific provider form for the parameters found in ExtraInfo
			if (!String.IsNullOrEmpty(strVPathProviderDetails)) {
				// The cast throws InvalidCastException if the control at this path does not derive
				// from EmailDetailsControlBase.
				EmailDetailsControlBase ctrlDetailsForm = (EmailDetailsControlBase)LoadProviderForm(strVPathProviderDetails);
				ctrlDetailsForm.ID = strVPathProviderDetails;
				ctrlBaseProviderForm.LoadDetailsControl(ctrlDetailsForm);
			}

			// This runs after LoadDetailsControl, so any details form is already attached when the
			// base form is initialised for the type.
			ctrlBaseProviderForm.InitControls(iTypeID, strTypeName);

			this.PanelEditProvider.Controls.Add(ctrlBaseProviderForm);
			
		}

		/// <summary>
		/// Builds the form the same way as the create path, but skips InitControls. The form is
		/// filled from the given bag after it has been added to the panel.
		/// </summary>
		protected override void AppendEditProviderForm(string strVPathProviderDetails, ProviderBag pBag) {

			this.PanelEditProvider.Controls.Clear();

			//Load the base form for Email Provider parameters
			string strVPathBaseControl = ResolveUrl("BaseEmailProviderControl.ascx");			

			BaseEmailProviderControl ctrlBaseProviderForm = (BaseEmailProviderControl)LoadProviderForm(strVPathBaseControl);

			int iProviderSelectedIndex = int.Parse(this.DropDownListProvider.SelectedValue);			

			ctrlBaseProviderForm.ID = strVPathProviderDetails;

			//Load the specific provider form for the parameters found in ExtraInfo
			if (!String.IsNullOrEmpty(strVPathProviderDetails)) {

				EmailDetailsControlBase ctrlDetailsForm =  (EmailDetailsControlBase)LoadProviderForm(strVPathProviderDetails);
				ctrlDetailsForm.ID = strVPathProviderDetails;
				ctrlBaseProviderForm.LoadDetailsControl(ctrlDetailsForm);
			}

			this.PanelEditProvider.Controls.Add(ctrlBaseProviderForm);

			// A bag of another kind fails the cast, and the form is then left unfilled.
			EmailRouteProviderBag eBag = pBag as EmailRouteProviderBag;

			if (eBag != null)
				ctrlBaseProviderForm.FromProvider(eBag);


		}




		

	}
}
