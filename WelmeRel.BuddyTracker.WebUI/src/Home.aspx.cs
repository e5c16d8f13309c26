/*
 * Builds the main tracking page, which gets its language module and page services from a
 * WelmeRelComMaster master page. On each request Page_Load asks the master to add its phrase book,
 * map, startup scripts and service includes. Page_Load then fills every Literal from the master's
 * language module. The master's current-page marker is set on the first request only. OnPreInit
 * and OnUnload together time the request, and the elapsed milliseconds are logged.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Directory;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Web.UI;
using NLog;

namespace WelmeRel.BuddyTracker.WebUI
{
    public class Home : PageBase
    {
        #region Controls
        protected Literal BT_HOME_LISTTITLE_MYBUDDIES;
        protected Literal BT_HOME_LISTTITLE_MYGROUPS;
        protected Literal BT_HOME_LEFTPANE_MAPOPTIONS;
        protected Literal BT_HOME_LEFTPANE_FOLLOWSELECTED;
        protected Literal BT_HOME_LEFTPANE_SENDING;
        protected Literal BT_HOME_LEFTPANE_NOTSENDING;
        protected Literal BT_HOME_LEFTPANE_PENDING;
        protected Literal BT_HOME_LEFTPANE_NEVERBEENSEEN;
        protected Literal BT_HOME_MIDDLEPANE_NOWSHOWING;
        protected Literal BT_HOME_MIDDLEPANE_POSITION;
        protected Literal BT_HOME_INFOCONTROL_INFO;
        protected Literal BT_HOME_INFOCONTROL_TRACKS;
        protected Literal BT_HOME_INFOCONTROL_USERINFO;
        protected Literal BT_HOME_INFOCONTROL_POSITIONINFO;
        protected Literal BT_HOME_INFOCONTROL_USERNAME;
        protected Literal BT_HOME_INFOCONTROL_LAT;
        protected Literal BT_HOME_INFOCONTROL_SPEED;
        protected Literal BT_HOME_INFOCONTROL_NAME;
        protected Literal BT_HOME_INFOCONTROL_LON;
        protected Literal BT_HOME_INFOCONTROL_ALT;
        protected Literal BT_HOME_INFOCONTROL_UNITMETER;
        protected Literal BT_HOME_INFOCONTROL_LASTUPDATED;
        protected Literal BT_HOME_INFOCONTROL_HEADING;
        protected Literal BT_HOME_INFOCONTROL_SELECTTRACK;
        protected Literal BT_HOME_INFOCONTROL_DEFINETRACK;
        protected Literal BT_HOME_INFOCONTROL_FORMATEX;
        protected Literal BT_HOME_INFOCONTROL_START;
        protected Literal BT_HOME_INFOCONTROL_DISTANCE;
        protected Literal BT_HOME_INFOCONTROL_STOP;
        protected Literal BT_HOME_INFOCONTROL_SELECTEDTRACKSTART;
        protected Literal BT_HOME_INFOCONTROL_SELECTEDDISTANCE;
        protected Literal BT_HOME_INFOCONTROL_SELECTEDTRACKSTOP;
        #endregion Controls

        #region Properties
        /// <summary>
        /// The field is set when the page is constructed and set again in OnPreInit. UtcNow is used
        /// on both ends of the measurement, so local clock changes such as daylight saving do not
        /// skew the result.
        /// </summary>
        private DateTime m_PageLoadTime = DateTime.UtcNow;

		private static Logger m_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cast fails if the page is given a master that is not WelmeRelComMaster, so every member
        /// using m_MasterPage depends on that master.
        /// </summary>
        private WelmeRelComMaster m_MasterPage { get { return (WelmeRelComMaster)Master; } }
        /// <summary>
        /// Lang reads the same module that m_SetTexts uses, so outside callers see the texts in the
        /// page's language.
        /// </summary>
        public Privitix.Localization.Language.Module Lang { get { return this.m_MasterPage.Lang; } }
        #endregion Properties


        #region EventMethods
        #region Events
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postbacks this assignment is skipped, and the master keeps whatever CurrentPage
            // value it already has.
            if (!IsPostBack)
            {
                this.m_MasterPage.CurrentPage = CurrentWelmeRelSubPage.Home;
            }

            // These four calls run on every request, postbacks included, and always before the
            // literals are filled.
            m_MasterPage.AddPhraseBook();
            m_MasterPage.AddGoogleMap();
            m_MasterPage.AddStartupScripts();
            m_MasterPage.AddServiceIncludes();
            
            // The texts are reassigned on every request, so each Literal shows the current
            // module's value and not one carried over from the previous response.
            m_SetTexts();
        }


        #endregion Events

        #region Page events

        protected override void OnPreInit(EventArgs e)
        {
            // Timing starts at the first lifecycle step. For example, a PreInit stamp followed
            // 1,250,000 ticks later by Unload is logged as 125 MS, because there are 10,000 ticks
            // per millisecond.
            m_PageLoadTime = DateTime.UtcNow;
            base.OnPreInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Together with the message after base.Render, this marks the span of the render phase
            // in the debug log.
            m_logger.Debug("OnPreRender");

            base.OnPreRender(e);
        }

        protected override void OnUnload(EventArgs e)
        {
            // Subtracting the raw ticks gives a span in 100-nanosecond units, and
            // TotalMilliseconds converts it.
            TimeSpan tsLoad = new TimeSpan(DateTime.UtcNow.Ticks - m_PageLoadTime.Ticks);
            // This is logged at Info level for every request to this page.
            m_logger.Info("LoadTime = {0}MS", tsLoad.TotalMilliseconds);


            base.OnUnload(e);

        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The base render writes all markup first, so "After Render" is logged once output has
            // been produced.
            base.Render(writer);
            m_logger.Debug("After Render"); 
        }
        #endregion Page events
        #endregion EventMethods


        #region Methods

        /// <summary>
        /// Each Literal's Text is looked up in Lang.Server under a key that is exactly the field's
        /// name. A new label needs both a protected Literal field and a matching resource key.
        /// Texts are only set here, after the master has added its scripts.
        /// </summary>
        private void m_SetTexts()
        {
            this.BT_HOME_LISTTITLE_MYBUDDIES.Text = this.m_MasterPage.Lang.Server["BT_HOME_LISTTITLE_MYBUDDIES"];
            this.BT_HOME_LISTTITLE_MYGROUPS.Text = this.m_MasterPage.Lang.Server["BT_HOME_LISTTITLE_MYGROUPS"];
            this.BT_HOME_LEFTPANE_MAPOPTIONS.Text = this.m_MasterPage.Lang.Server["BT_HOME_LEFTPANE_MAPOPTIONS"];
            this.BT_HOME_LEFTPANE_FOLLOWSELECTED.Text = this.m_MasterPage.Lang.Server["BT_HOME_LEFTPANE_FOLLOWSELECTED"];
            this.BT_HOME_LEFTPANE_NEVERBEENSEEN.Text = this.m_MasterPage.Lang.Server["BT_HOME_LEFTPANE_NEVERBEENSEEN"];
            this.BT_HOME_LEFTPANE_SENDING.Text = this.m_MasterPage.Lang.Server["BT_HOME_LEFTPANE_SENDING"];
            this.BT_HOME_LEFTPANE_NOTSENDING.Text = this.m_MasterPage.Lang.Server["BT_HOME_LEFTPANE_NOTSENDING"];
            this.BT_HOME_LEFTPANE_PENDING.Text = this.m_MasterPage.Lang.Server["BT_HOME_LEFTPANE_PENDING"];

            // These two entries fill the middle pane headings.
            this.BT_HOME_MIDDLEPANE_NOWSHOWING.Text = this.m_MasterPage.Lang.Server["BT_HOME_MIDDLEPANE_NOWSHOWING"];
            this.BT_HOME_MIDDLEPANE_POSITION.Text = this.m_MasterPage.Lang.Server["BT_HOME_MIDDLEPANE_POSITION"];

            // The info control labels follow in alphabetical order of their keys.
            this.BT_HOME_INFOCONTROL_ALT.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_ALT"];
            this.BT_HOME_INFOCONTROL_DEFINETRACK.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_DEFINETRACK"];
            this.BT_HOME_INFOCONTROL_DISTANCE.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_DISTANCE"];
            this.BT_HOME_INFOCONTROL_FORMATEX.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_FORMATEX"];
            this.BT_HOME_INFOCONTROL_HEADING.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_HEADING"];
            this.BT_HOME_INFOCONTROL_INFO.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_INFO"];
            this.BT_HOME_INFOCONTROL_LASTUPDATED.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_LASTUPDATED"];
            this.BT_HOME_INFOCONTROL_LAT.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_LAT"];
            this.BT_HOME_INFOCONTROL_LON.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_LON"];
            this.BT_HOME_INFOCONTROL_NAME.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_NAME"];
            this.BT_HOME_INFOCONTROL_POSITIONINFO.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_POSITIONINFO"];
            this.BT_HOME_INFOCONTROL_SELECTEDDISTANCE.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_SELECTEDDISTANCE"];
            this.BT_HOME_INFOCONTROL_SELECTEDTRACKSTART.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_SELECTEDTRACKSTART"];
            this.BT_HOME_INFOCONTROL_SELECTEDTRACKSTOP.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_SELECTEDTRACKSTOP"];
            this.BT_HOME_INFOCONTROL_SELECTTRACK.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_SELECTTRACK"];
            this.BT_HOME_INFOCONTROL_SPEED.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_SPEED"];
            this.BT_HOME_INFOCONTROL_START.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_START"];
            this.BT_HOME_INFOCONTROL_STOP.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_STOP"];
            this.BT_HOME_INFOCONTROL_TRACKS.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_TRACKS"];
            this.BT_HOME_INFOCONTROL_UNITMETER.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_UNITMETER"];
            this.BT_HOME_INFOCONTROL_USERINFO.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_USERINFO"];
            this.BT_HOME_INFOCONTROL_USERNAME.Text = this.m_MasterPage.Lang.Server["BT_HOME_INFOCONTROL_USERNAME"];
        }
        #endregion Methods
    }
}
