/*
 * Serves as the mobile login page and as the view that LoginPresenter drives. Page_Load builds the
 * presenter and sets the button captions. On the first request only, it also raises OnInitView.
 * The button clicks raise OnLogin and OnApplicationSelected. The password is copied into ViewState
 * on login so that later postbacks can still read it. ListApplications fills the radio list and
 * switches to the selection view, and PostLoginView ends the page with a redirect to summary.aspx.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WelmeRel.VehicleTracker.Presentation.Mobile;
using NLog;
using Privitix.Directory;

namespace WelmeRel.VehicleTracker.WebUI.Mobile
{
    public class index : BaseView, ILoginView
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected HtmlForm form1;
        protected MultiView MultiViewMain;
        protected System.Web.UI.WebControls.View ViewLogin;
        protected TextBox TextBoxUsername;
        protected TextBox TextBoxPassword;
        protected Button ButtonLogin;
        protected Label LabelError;
        protected System.Web.UI.WebControls.View ViewSelectApplication;
        protected RadioButtonList RadioButtonListApplicationa;
        protected Button ButtonSelectApplication;

        #region ILoginView Members

        public override event EventHandler OnInitView;

        public event EventHandler OnLogin;

        public event EventHandler OnApplicationSelected;

        protected override void Page_Load(object sender, EventArgs e)
        {
            // On the first request, the msg query value is used as a VehicleTracker language key,
            // not as text to show.
            if (!IsPostBack && Request.QueryString["msg"] != null)
            {
                DisplayError(Request.QueryString["msg"]);
            }
           
            // The presenter is created on every request, postbacks included, and before the click
            // handlers, which ASP.NET runs after Load.
            LoginPresenter presenter = new LoginPresenter(this);

            ButtonLogin.Text = Locale.Lang[LANG_MODULE].Server["MOBILE_LOGIN_BUTTON_LOGIN"];
            ButtonSelectApplication.Text = Locale.Lang[LANG_MODULE].Server["MOBILE_LOGIN_BUTTON_SELECTAPP"];

            // Initialize presenter when the view is loaded for the first time
            if (!IsPostBack && OnInitView != null)
            {
                OnInitView(this, EventArgs.Empty);
            }
        }

        public override string Name
        {
            get
            {
                return "login";
            }
        }

        public string Username
        {
            get
            {
                return TextBoxUsername.Text;
            }
            set
            {
                TextBoxUsername.Text = value;
            }
        }

        public string Password
        {
            get
            {
                return ViewState["Password"] as string;
            }
            set
            {
                ViewState["Password"] = value;
            }
        }

        /// <summary>
        /// The selected value is the application ID that ListApplications wrote. With nothing
        /// selected, SelectedValue is an empty string and Int32.Parse throws FormatException.
        /// </summary>
        public int SelectedApplication
        {
             get
            {
                return Int32.Parse(RadioButtonListApplicationa.SelectedValue);
            }
        }

        #endregion ILoginView Members

        protected void ButtonLogin_Clicked(object sender, EventArgs e)
        {
            // The password must be kept manually since the password textbox doesn't keep its Text property.
            Password = TextBoxPassword.Text;

            if (OnLogin != null)
            {
                OnLogin(this, EventArgs.Empty);
            }
        }

        protected void ButtonSelectApplication_Clicked(object sender, EventArgs e)
        {
            if (OnApplicationSelected != null)
            {
                OnApplicationSelected(this, EventArgs.Empty);
            }
        }

        #region ILoginView Members

        /// <summary>
        /// Clearing first keeps repeat calls from stacking duplicate items. The first item is
        /// preselected so SelectedApplication has a value whenever the list is not empty.
        /// </summary>
        public void ListApplications(IEnumerable<Application> applications)
        {
            RadioButtonListApplicationa.Items.Clear();
            foreach(Application application in applications)
            {
                RadioButtonListApplicationa.Items.Add(new ListItem(application.Name, application.ID.ToString()));
            }

            if (RadioButtonListApplicationa.Items.Count > 0)
            {
                RadioButtonListApplicationa.SelectedIndex = 0;
            }
            
            MultiViewMain.SetActiveView(ViewSelectApplication);
        }

        /// <summary>
        /// The session ID is encrypted by EncryptSessionID and then URL-encoded because it goes
        /// into the query string. Passing true ends the response after the redirect.
        /// </summary>
        public virtual void PostLoginView(string strView, int iApplicationID, int iSessionID)
        {
           Response.Redirect(string.Format("summary.aspx?s={0}&a={1}",  HttpUtility.UrlEncodeUnicode(EncryptSessionID(iSessionID)), iApplicationID), true);
        }
        /// <summary>
        /// Keys are looked up in the VehicleTracker module, while the button captions come from
        /// LANG_MODULE.
        /// </summary>
        public override void DisplayError(string strError)
        {
            LabelError.Text = Locale.Lang["VehicleTracker"].Server[strError];
        }

        #endregion ILoginView Members
    }
}
