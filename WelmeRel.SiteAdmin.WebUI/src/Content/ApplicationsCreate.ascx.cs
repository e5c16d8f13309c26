/*
 * Runs a wizard that creates a vehicle tracker application. The user names it and may pick a
 * template, then adds administrators, then sets properties, localization and auto-logout. Each
 * Next click is validated, and a failure keeps the wizard on its current step. Finish checks the
 * create privilege again and saves the application, its new users and its settings in one
 * transaction. After commit it sends a merge command when a template was chosen, then hands off to
 * the Applications page. Any exception during Finish moves the wizard to the permanent error step.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.License;
using Privitix.Templating;
using Privitix.Validation;
using WelmeRel.SiteAdmin.WebUI.Controls;
using WelmeRel.VehicleTracker;
using Privitix.Web;
using Privitix.Web.UI;
using Privitix.DAO;
using NLog;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using Privitix.Nmea;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	public class ApplicationsCreate : UserControlBase, ILayoutContent 
	{
		protected Panel PanelPrivilegeError;
		protected Label LabelErrorText;	
		protected PlaceHolder PlaceHolderApplicationsCreate;
		protected Wizard WizardCreateApplication;
		protected WizardStep Step1;
		protected HtmlGenericControl PlaceHolderTemplate;
		protected DropDownList DropDownListTemplates;
		protected TextBox TextBoxApplicationName;
		protected Label LabelApplicationNameError;
		protected TextBox TextBoxApplicationDescriptino;
		protected WizardStep Step2;
		protected ApplicationAdministratorControl ApplicationAdministrator;
		protected WizardStep Step3;
		protected ApplicationPropertiesControl ApplicationProperties;
		protected PlaceHolder PlaceHolderLocalization;
		protected LocalizationControl LocalizationControl;
		protected PlaceHolder PlaceHolderAutoLogout;
		protected AutoLogoutControl AutoLogoutControl;
		protected WizardStep StepPermanentError;
		protected Label LabelPermanentError;
		protected WizardStep StepComplete;
		protected ApplicationSummaryControl ApplicationSummary;
		protected LinkButton LinkButtonGoToApp;
		/// <summary>
		/// Set by the Previous and Next click handlers, which run before ActiveStepChanged in the
		/// same postback, so 1 means forward and -1 means back. As an instance field it is not kept
		/// between requests and starts at 0 on each one.
		/// </summary>
		private int m_iDirection = 0;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		public void OnLoaded(bool bIsPostBack)
		{
			// Setup runs only on the first load, so postbacks keep the wizard's current step and
			// entered values.
			if(!bIsPostBack)
			{
				try
				{
					// If the check fails, the page error is shown and the create panel is not made
					// visible here.
					Privitix.Directory.Session.CurrentSession.AssertApplicationPrivileges(new string[] {"_CreateApplication"});
					PlaceHolderApplicationsCreate.Visible = true;

					InitWizard();

					if(Request.QueryString["q"] == "new")
 					{
 					
 					}
				}
				catch (AuthorizationException e1)
				{
					((SiteAdmin)Page).TriggerError(e1.Message);
				}
			}
		}

		protected virtual void InitWizard()	
		{
			// Cancel also comes through here, so the template list is rebuilt and all step 1
			// inputs and the error text are cleared.
			m_CreateTemplateList();
			
			WizardCreateApplication.MoveTo(Step1);

			TextBoxApplicationDescriptino.Text = string.Empty;
			TextBoxApplicationName.Text = string.Empty;

			LabelPermanentError.Text = string.Empty;
		}

		protected void m_CreateTemplateList()
		{
			DropDownListTemplates.Items.Clear();

			ApplicationReader r = new ApplicationReader();
			// Only templates of the VehicleTrackerApplication type are listed, matching the type
			// that CollectApplication creates.
			List <ApplicationBag> list = new List<ApplicationBag>(r.GetTemplates(typeof(VehicleTrackerApplication).FullName));

			list.Sort(delegate(ApplicationBag a1, ApplicationBag a2) { return a1.Name.CompareTo(a2.Name); });
			
			foreach(ApplicationBag b in list)
			{
				// The item value is the template ID, which Finish reads back through
				// SelectedValue.
				DropDownListTemplates.Items.Add(new ListItem(b.Name, b.ID.ToString()));
			}

			// The "Empty (Advanced)" choice, value 0, is added only when real templates exist.
			// Choosing it means no merge.
			if (DropDownListTemplates.Items.Count > 0)
			{
				DropDownListTemplates.Items.Add(new ListItem("Empty (Advanced)", "0"));
			}

			// The last item whose text is "Basic One" becomes the default, and -1 leaves nothing
			// selected. For example, the templates "Zeta" and "Basic One" sort to "Basic One",
			// "Zeta", "Empty (Advanced)", giving index 0.
			int iDefaultIndex = -1;
			for (int i = 0; i < DropDownListTemplates.Items.Count; i++)
			{		
				if (DropDownListTemplates.Items[i].Text == "Basic One")
				{
					iDefaultIndex = i;
				}
			}	
			
			DropDownListTemplates.SelectedIndex = iDefaultIndex;
			// With no templates the picker is hidden, and Finish then uses template ID 0.
			PlaceHolderTemplate.Visible = DropDownListTemplates.Items.Count > 0;
		}

		protected void WizardCreateApplication_ActiveStepChanged(object sender, EventArgs e)
		{
			if (WizardCreateApplication.ActiveStepIndex == 0)
			{
			}
			else if (WizardCreateApplication.ActiveStepIndex == 1)
			{
				// The administrator control is reset only when moving forward into this step, so
				// entries survive a return from step 3.
				if (m_iDirection > 0) 
				{
					ApplicationAdministrator.InitControl(null);
				}
			}
			else if (WizardCreateApplication.ActiveStepIndex == 2)
			{
				// Properties, localization and auto-logout are re-initialized on every entry to
				// step 3, in either direction.
				ApplicationProperties.InitControl();
				PlaceHolderLocalization.Visible = true;
				PlaceHolderAutoLogout.Visible = true;

				LocalizationControl.InitControl(null);
				AutoLogoutControl.InitControl(null);
			}
		}

		protected void WizardCreateApplication_PreviousButtonClick(object sender, WizardNavigationEventArgs e)
		{
			m_iDirection = -1;
		}

		protected void WizardCreateApplication_NextButtonClick(object sender, WizardNavigationEventArgs e)
		{
			m_iDirection = 1;

			Validator validator = new Validator();

			List<ValidationError> listOfErrors = null;

			// Step 0 only requires a non-empty name. Steps 1 and 2 run the Validator over their
			// controls, and any error cancels the move.
			if (e.CurrentStepIndex == 0)
			{	
				LabelApplicationNameError.Text = string.Empty;

				if (string.IsNullOrEmpty(TextBoxApplicationName.Text))
				{
					e.Cancel = true;					
					LabelApplicationNameError.Text = "You must enter a name";
				}
			}
			else if (e.CurrentStepIndex == 1)
			{
				listOfErrors = new List<ValidationError>(validator.Validate(ApplicationAdministrator));
				
				if (listOfErrors.Count > 0)
				{
					e.Cancel = true;		
				}
			}
			else if (e.CurrentStepIndex == 2)
			{
				listOfErrors = new List<ValidationError>(validator.Validate(ApplicationProperties));

				if (listOfErrors.Count > 0)
				{
					e.Cancel = true;		
				}
			}

			// The step index and whether the move was cancelled are logged, followed by each
			// validation message.
			m_nlog.Info("Add application Step: {0} has error: {1}", WizardCreateApplication.ActiveStepIndex, e.Cancel);
			
			if(listOfErrors != null)
			{
				foreach(ValidationError a in listOfErrors)
				{
					m_nlog.Info("ValidationError: {0}", a.Message);
				}
			}
		}

		protected void WizardCreateApplication_CancelButtonClick(object sender, EventArgs e)
		{
			m_nlog.Info("AddApplicationWizard Cancel");
			InitWizard();
		}

		protected void WizardCreateApplication_FinishButtonClick(object sender, WizardNavigationEventArgs e)
		{
			m_nlog.Info("Finish add application started");
			
			try
			{
				// The privilege is checked again here because Finish is a separate postback from
				// the initial load.
				Privitix.Directory.Session.CurrentSession.AssertApplicationPrivileges(new string[] {"_CreateApplication"});
			
				Application app = CollectApplication();
				
				if (app != null)
				{
					using (AutoTransaction trans = new AutoTransaction())
					{
						// The result is 0 when the list is empty or "Empty (Advanced)" is
						// selected. Any positive ID marks the application as merging.
						int iApplicationTemplateID = DropDownListTemplates.Items.Count > 0 ? Convert.ToInt32(DropDownListTemplates.SelectedValue) : 0;
						
						if (iApplicationTemplateID > 0)
						{
							app.IsMerging = true;
						}

						foreach (GateUser u in ApplicationAdministrator.CollectNewUsers())
						{
							if (u.IsNew)
							{
								// A new user is saved inside the transaction, but the push to the
								// online server and the cache clear run only after a successful
								// commit. Their failures are logged and do not affect the new
								// application.
								u.Update();
								TransactionDoneHelper.OnTransactionDone(
									delegate(Transaction trans2, bool success)
									{
										if (success)
										{
											try
											{
												PushUpdatedUserCmdBuilder b = new PushUpdatedUserCmdBuilder(u.ID);
												WelmeRelClientTrust.Execute(b);
												//Push user directory
												WelmeRelClientTrust.Execute(new Privitix.Nmea.Command.Cache(new Privitix.Directory.AuthenticationManager(), Privitix.Nmea.Command.ICacheAction.Clear, null));
											}
											catch (Exception ex)
											{
												m_nlog.ErrorException(ex.GetType().ToString(), ex);
											}
										}
									});
							}
							// Every collected user, new or existing, becomes an administrator of
							// the application.
							app.AddAdministrator(u);
						}				

						app.Expire = ApplicationProperties.ExpireUTC;
						app.MaxUsers = ApplicationProperties.MaxUsers;
						app.PasswordExpireDays = ApplicationProperties.PasswordExpiresDays;
						app.Update();

						ApplicationSettings appSettings = SettingsManager.GetApplicationSettings(app.ID);

						// The logout URL setting is written only when one was entered.
						if (!string.IsNullOrEmpty(ApplicationProperties.LogoutURL))
						{
							appSettings.SetValue(Privitix.Web.Application.SettingsKeys.URL_LOGOUT, ApplicationProperties.LogoutURL);
						}

						appSettings.Update();

						if (LocalizationControl.Visible)
						{
							LocalizationControl.Save(app);
						}

						if (AutoLogoutControl.Visible)
						{
							AutoLogoutControl.Save(app);
						}
													
						// The user limit and the license are checked before commit, so an
						// exception here reaches the catch block and the commit is skipped.
						app.CheckMaxUsers();

						LicenseManager m = new LicenseManager();
						m.CheckValid();

						trans.Commit();
						
						m_nlog.Info("Application added {0}", app);
						
						if (iApplicationTemplateID > 0)
						{
							// The merge gets the site's base URL with "SiteAdmin" removed from it.
							// The merge command is sent only after the commit has completed.
							string baseUrl = Url.ResolveApplicationBaseUrl(HttpContext.Current).Replace("SiteAdmin", "");
							WelmeRelClientTrust client = new WelmeRelClientTrust();
							client.ConnectTrusted();
							client.CmdToServer(new MergeApplicationCmdBuilder(iApplicationTemplateID, app.ID, baseUrl, TemplateMode.Replace));
							client.Disconnect();
						} 
					
						// This method is called directly with the new application ID as the
						// command argument, which becomes the switch target.
						LinkButtonGoToApp_Command(null, new CommandEventArgs("navigate", app.ID));
					}
				}
				else
				{
					m_nlog.Error("Unknown application type");
				}
			}
			catch (Exception boException)
			{
				// Every failure, including a failed privilege check, shows its message on the
				// permanent error step.
				m_nlog.ErrorException(boException.GetType().ToString(), boException);
				m_nlog.Error("Error while creating new application. Message = {0}", boException.Message);
				LabelPermanentError.Text = boException.Message;
				WizardCreateApplication.MoveTo(StepPermanentError);
			}
		}

		protected void LinkButtonGoToApp_Command(object sender, CommandEventArgs e)
		{
			try
			{
				// Without the edit privilege the success message is still shown, but no switch to
				// the new application is set. Both paths then navigate to the Applications search
				// page.
				Privitix.Directory.Session.CurrentSession.AssertApplicationPrivileges(new string[] {"_EditApplication"});
				((SiteAdmin)this.Page).TriggerSuccess("The application was created successfully. See below for additional settings.");
				((SiteAdmin)this.Page).SwitchState = e.CommandArgument.ToString();
			}
			catch (AuthorizationException)
			{
				((SiteAdmin)this.Page).TriggerSuccess("The application was created successfully.");				
				((SiteAdmin)this.Page).SwitchState = "";
			}

			((SiteAdmin)this.Page).NavigateTo("Applications", "Search and Manage");
		}	
	
		/// <summary>
		/// Subclasses can return a different application type. Finish logs "Unknown application
		/// type" when this returns null.
		/// </summary>
		protected virtual Application CollectApplication()
		{
			Application app = new VehicleTrackerApplication();	
			app.Name = TextBoxApplicationName.Text;
			app.Description = TextBoxApplicationDescriptino.Text;

			return app;
		}
	}
}
