/*
 * Edits the core and plugin privileges of one application's current role tag, keeping the
 * application id and BOType in ViewState between postbacks. InitControl binds both repeaters, or
 * hides the whole control when there is no current role tag; Save writes both repeaters back and
 * rethrows any failure so the caller's transaction sees it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    using Privitix.DAO;
    using Privitix.Directory;
    using Privitix.Directory.Security;
    using WelmeRel.WebControls;
    using NLog;
    public partial class ApplicationPrivilegesControl : PrivilegeControlBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The key uses UniqueID, so several instances on one page keep separate values; unset it
        /// reads 0.
        /// </summary>
        protected override int ApplicationID
        {
            get
            {
                return Convert.ToInt32(ViewState[UniqueID + "_APP_ID"]);
            }
            set
            {
                ViewState[UniqueID + "_APP_ID"] = value;
            }
        }

        /// <summary>
        /// ToString on a missing ViewState entry throws, so InitControl must have stored the type
        /// first.
        /// </summary>
        protected override string ApplicationBOType
        {
            get
            {
                return ViewState[UniqueID + "_APP_BO_TYPE"].ToString();
            }
            set
            {
                ViewState[UniqueID + "_APP_BO_TYPE"] = value;
            }
        }

        /// <summary>
        /// The base initialisation runs first, then id and type are stored before binding, so the
        /// repeaters' binding can read them.
        /// </summary>
        public override void InitControl(Application app, Privitix.Web.UI.TabLayout unfilteredLayout)
        {
            // Lets Initated privilege control first
            base.InitControl(app, unfilteredLayout);

            this.ApplicationID = app.ID;
            this.ApplicationBOType = app.BOType;

            if (GetCurrentRoleTag() != null)
            {
                Core_DataBind(RepeaterCore);
                Plugins_DataBind(RepeaterPlugins, PlaceHolderPlugins);
                this.Visible = true;
            }
            else
                this.Visible = false;
        }

        /// <summary>
        /// Logs and rethrows, so a failure aborts the enclosing save instead of being swallowed.
        /// </summary>
        public void Save()
        {
            try
            {
                Save(RepeaterCore, RepeaterPlugins);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Unable to save privileges");
                throw ex;
            }
        }

        /// <summary>
        /// Selects the role tag first, so the GetCurrentRoleTag check in InitControl sees it.
        /// </summary>
        internal void InitControl(Application app, int iRoleID, Privitix.Web.UI.TabLayout unfilteredLayout)
        {
            SetRoleTag(iRoleID);
            InitControl(app, unfilteredLayout);
        }
    }
}
