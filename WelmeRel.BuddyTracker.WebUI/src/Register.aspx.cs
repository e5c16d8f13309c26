/*
 * Registers a user for the application named by the appid query value. It either creates a new
 * user or activates one invited by mail through the encrypted id query value. Page_Load localizes
 * the validator messages and, on first load, copies the invited user's id and email into the form.
 * ButtonRegister_Click validates the page, copies the fields onto that same user object, and calls
 * Register or ActivateUser on the application taken from WebContext. WebContext (and through it
 * Lang) and m_UserToRegister are each built on first use and cached for the page instance.
 */
namespace WelmeRel.BuddyTracker.WebUI
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.Reflection;
    using System.Net.Mail;
    using NLog;

	/// <summary>
	/// Summary description for Register. 
	/// </summary>
	public class Register : Privitix.Web.UI.PageBase
	{


		/// <summary>
		/// Logger
		/// </summary>
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden registrationId;

        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MessageContainer;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.HyperLink LinkLogin2;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.TextBox TextBoxScreenname;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegExpUsername;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.CustomValidator ValidateUsername;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.TextBox TextBoxName;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.TextBox TextBoxSurname;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.TextBox TextBoxEmail;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.RegularExpressionValidator EmailValidator;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredValEmail;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.TextBox TextBoxPassword1;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator1;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorPassword;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorPassword;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.TextBox TextBoxPassword2;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxLicense;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.CustomValidator Customvalidator1;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.Button ButtonRegister;

        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.Label LabelErrorMessage;

        #region Overload function for debugging logged users
        /// <summary>
        /// OnPreInit function
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnPreInit(System.EventArgs e)
        {
            m_logger.Debug("OnPreInit");
            base.OnPreInit(e);
        }

        /// <summary>
        /// OnPreRender function
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnPreRender(System.EventArgs e)
        {
            m_logger.Debug("OnPreInit Page");
            base.OnPreRender(e);
        }

        /// <summary>
        /// OnUnload function
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnUnload(System.EventArgs e)
        {
            m_logger.Debug("OnUnload Page");
            base.OnUnload(e);
        }

        /// <summary>
        /// Render
        /// </summary>
        /// <param name="writer">HtmlTextWriter</param>
		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
            m_logger.Debug("After Render Page");
		}
        #endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
                if (Request.QueryString["appid"] != null)
                {
                    // The appid is appended unchanged, only when present.
                    LinkLogin2.NavigateUrl = "Index.aspx?appid=" + Request.QueryString["appid"];
                }
                // Cleared on every request, since a Label keeps its text in view state across
                // postbacks.
                LabelErrorMessage.Text = string.Empty;

                // Localize validators.
                
                RegExpUsername.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_INVALIDUSERNAME"];
                // Each Lang lookup goes through WebContext, so the first one here builds the
                // application and locale.
                ValidateUsername.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_USEREXIST"];
                ValidateUsername.Text = Lang.Server["BT_REGISTER_FORM_ERROR_USEREXIST"];
                EmailValidator.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_INVALIDEMAIL"];
                RequiredValEmail.Text = Lang.Server["BT_REGISTER_FORM_ERROR_INVALIDEMAIL"];
                CompareValidator1.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_PWDMISSMATCH"];
                RequiredFieldValidatorPassword.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_PWDREQUIRED"];
                RegularExpressionValidatorPassword.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_PWDINVALID"];
                Customvalidator1.ErrorMessage = Lang.Server["BT_REGISTER_FORM_ERROR_TERMSOFUSE"];
                ButtonRegister.Text = Lang.Server["BT_REGISTER_FORM_BUTTONREGISTERTEXT"];
                

                // Prefills only on the first request; on postback the posted values stay as
                // submitted.
                if (!IsPostBack)
                {
                    try
                    {
                        // Any exception while loading or reading the invited user is discarded,
                        // leaving both fields unfilled.
                        registrationId.Value = m_UserToRegister.ID.ToString();
                        TextBoxEmail.Text = m_UserToRegister.Email;
                        
                    }
                    catch
                    {

                    }
                    
                }
			}
			catch(Exception exc)
			{
				// Logs the failure, then passes it on to the caller.
				m_logger.ErrorException(exc.Message,exc); 
				throw exc;
			}
		}


		/// <summary>
		/// The server protected Locale instance
		/// </summary>
		public Privitix.Localization.Language.Module Lang
		{
			get
			{
				return WebContext.Locale.Lang["BuddyTracker"];
			}			
		}


		Privitix.ApplicationContext m_Context;

		public override Privitix.ApplicationContext WebContext
		{
			get
			{
                // Built once per page instance. A missing or non-integer appid leaves the
                // application null and uses the default locale. If LoadByID throws, m_Context
                // stays null and the next read tries again.
                if (m_Context == null)
                {
                    BuddyTrackerApplication myApplication = null;
                    Privitix.Localization.Locale myLocale = null;
                    int appid = 0;
                    if (Request.QueryString["appid"] != null)
                    {
                        if (int.TryParse(Request.QueryString["appid"], out appid))
                        {
                            myApplication = new BuddyTrackerApplication();
                            myApplication.LoadByID(appid);

                            // Uses the locale tied to the loaded application instead of the server
                            // default.
                            myLocale = Privitix.Localization.LocaleFactory.CreateLocale(myApplication, Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
                        }
                    }

                    if (myLocale == null)
                    {
                        myLocale = Privitix.Localization.LocaleFactory.CreateLocale(Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
                    }

                    m_Context = new Privitix.ApplicationContext(null, myApplication, myLocale);
                }
				return m_Context;
			}
		}

		private WelmeRel.Online.GateUser m_userToRegister = null;

		private WelmeRel.Online.GateUser m_UserToRegister
		{
			get
			{
				// Without a non-empty id query value this stays an unloaded GateUser, which is the
				// object a new registration fills in.
				if (m_userToRegister == null)
				{
					m_userToRegister = new WelmeRel.Online.GateUser();
				
					if (Request.QueryString["id"] != null)
					{
						if(Request.QueryString["id"]!="")
						{
							int userId = Privitix.DAO.DAOBase.DecryptID(Request.QueryString["id"]);
							m_userToRegister.LoadByID(userId);
		                    // Logged only after LoadByID returns, so a failed load leaves no
		                    // entry.
		                    m_logger.Info("Register after mail invite user_id = {0}", userId);
						}
					}

				}
				return m_userToRegister;
			}
			set
			{
				m_userToRegister = value;
			}
		}

		protected void ButtonRegister_Click(object sender, System.EventArgs e)
		{
			// Runs all validators, including the two server-side custom ones below, before IsValid
			// is read.
			Page.Validate();
			if(Page.IsValid)
			{
				// Null when appid is missing or not an integer, which leads to the no-application
				// message below.
				BuddyTrackerApplication myApplication = WebContext.Application as BuddyTrackerApplication;

				if (myApplication != null)
				{
					// The same cached instance as m_UserToRegister, so the assignments below
					// change the object whose IsNew is tested next.
					WelmeRel.Online.GateUser newUser = m_UserToRegister;
                    
					try
					{
						newUser.Username = TextBoxScreenname.Text;
						newUser.Email = TextBoxEmail.Text;
						newUser.Name = TextBoxName.Text;
						newUser.Surname = TextBoxSurname.Text;
						newUser.Password = TextBoxPassword1.Text;
						
						// A user not loaded from the invite id is marked activated and registered.
						// An invited user is activated instead.
						if(m_UserToRegister.IsNew)
						{// Register
							newUser.IsActivated = true;
							myApplication.Register(newUser);	
						}
						else
						{					
							myApplication.ActivateUser(newUser);
						}

						// Success is shown only by making MessageContainer visible and positioning
						// it; nothing else signals it.
						MessageContainer.Attributes["style"] = "visibility:true; position:absolute; top:-50px; left:350px; z-index:1;";
					}
					catch (Privitix.Directory.DirectoryException dex)
					{
						// Shows the localized text for the exception's LanguageKey, followed by
						// the raw exception message.
						LabelErrorMessage.Text = Lang.Server[dex.LanguageKey] + "\n" + "Details: " + dex.Message;
						m_logger.ErrorException(dex.Message,dex); 
					}
					catch(WelmeRel.Online.CallaVexException ggoex)
					{
						LabelErrorMessage.Text = Lang.Server[ggoex.LanguageKey] + "\n" + "Details: " + ggoex.Message;
						m_logger.ErrorException(ggoex.Message,ggoex); 
					}
					catch(Privitix.DAO.DAOException daoex)
					{
						LabelErrorMessage.Text = Lang.Server[daoex.LanguageKey] + "\n" + "Details: " + daoex.Message;
						m_logger.ErrorException(daoex.Message,daoex); 
					}
					catch(Exception ex)
					{
                        // For any other exception, the exception message itself is used as the
                        // language key.
                        LabelErrorMessage.Text = Lang.Server[ex.Message]; 
                        m_logger.ErrorException(ex.Message, ex);
					}									
				}
				else
				{
                    LabelErrorMessage.Text = Lang.Server["BT_REGISTER_NO_APPLICATION_ID_PROVIDED"];
				}				
			}
		}
		

		protected void ValidateUsername_OnServerValidate(object sender, System.Web.UI.WebControls.ServerValidateEventArgs args)
		{	
			// IsValid keeps its initial value unless a user with that name loads with a nonzero
			// ID. Any exception during the lookup marks the name as valid.
			try
			{
				Privitix.Directory.User user = new Privitix.Directory.User();
				user.LoadByName(TextBoxScreenname.Text);
				
				// Validate if user exist			
				if(user.ID != 0)
				{
					args.IsValid = false;
				}				
			}
			catch (Exception e)
			{
				args.IsValid = true;
			}
		}

		protected void LicenseValidate(object sender, System.Web.UI.WebControls.ServerValidateEventArgs args)
		{	
			// Passes only when the license checkbox is checked.
			args.IsValid = CheckBoxLicense.Checked;			
		}

	}
}
