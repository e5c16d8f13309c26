using System.Collections.Generic;

using Privitix.Directory;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Localization;
using Privitix.Serialization;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Abstract class for rules performed after the TrackPoint has been stored in the database.
    /// </summary>
    [BaseType(Description = "Application Rule")]
    public abstract class ApplicationRule : Rule
    {
        /// <summary>
        /// Loaded lazily by Chain on first use and then cached; setting Chain does not refresh this
        /// cached instance.
        /// </summary>
        private RecorderRuleChain m_ruleChain = null;

        /// <summary>
        /// Initiates the ApplicationRule with defult values.
        /// </summary>
        public ApplicationRule() : base()
        {
        }

        /// <param name="bEnable">Default enable state for this rule.</param>
        /// <param name="iExecOrder">The order it should be executed in the chain.</param>
        public ApplicationRule(bool bEnable, int iExecOrder) : base(bEnable, iExecOrder)
        {
        }
        /// <summary>
        /// Process the TrackPoint.
        /// </summary>
        /// <param name="context">The context object containing, the user and application if any and the locale used to present localized messages.</param>
        /// <param name="gateMessage">The parsed TrackPoint.</param>
        /// <param name="gateEvents">Event list to add GateEvents (e.g. GeofenceEvents , GateUserEvent etc.) to.</param>
        /// <param name="messageHandle">Interface to change the TrackPoint latest in chain.</param>
        public abstract void Process(ApplicationRuleContext context, GateMessage gateMessage, List<GateEventWriter> gateEvents, GateMessageHandle messageHandle);

        /// <summary>
        /// Process historical position.
        /// </summary>
        public virtual void ProcessHistory(ApplicationRuleContext context, GateMessage gateMessage, List<GateEventWriter> gateEvents, GateMessageHandle messageHandle)
        {
        }

        /// <summary>
        /// DAO object to implement database storage.
        /// </summary>
        protected override RuleDAOSQL ObjDAO
        {
            get
            {
                // The DAO is created on first access and reused after that.
                if (DaoBaseObject == null)
                {
                    SetDaoObject(GateDAOFactory.GetDAOFactory().GetApplicationRuleDAO());
                }
                // The cast fails if a DAO of another type was set beforehand.
                return (ApplicationRuleDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// The default RecorderRuleChain for this rule
        /// </summary>
        public override RuleChain Chain
        {
            get
            {
                // The first get loads the chain whose ID the DAO holds at that moment; later
                // changes to ChainId are not seen by this instance.
                if (m_ruleChain == null)
                {
                    m_ruleChain = new RecorderRuleChain();
                    m_ruleChain.LoadByID(ObjDAO.ChainId);
                }
                return m_ruleChain;
            }
            set
            {
                // Stores the chain ID and drops the cached chain, so the next get loads the chain
                // for the new ID. A null value throws.
                ObjDAO.ChainId = value.ID;
                m_ruleChain = null;
            }
        }

        /// <summary>
        /// The default chain is an ApplicationRuleChain, but Chain itself loads a RecorderRuleChain
        /// by ID.
        /// </summary>
        protected override RuleChain CreateDefaultChain()
        {
            return new ApplicationRuleChain();
        }
    }

    /// <summary>
    /// Default ApplicationRuleChain
    /// </summary>
    public class ApplicationRuleChain : RuleChain
    {
        /// <summary>
        /// The default application rule chain name
        /// </summary>
        public static readonly string DEFAULT_APP_CHAIN_NAME = "_DEFAUL_APPLICATION_CHAIN";

        /// <summary>
        /// Ctor.
        /// </summary>
        public ApplicationRuleChain()
            : base(DEFAULT_APP_CHAIN_NAME)
        {
        }

        /// <summary>
        /// The reader of ApplicationRules
        /// </summary>
        /// <returns></returns>
        protected override RuleReader GetReader()
        {
            // The reader's DAO is bound to this chain's ID.
            return new ApplicationRuleReader(this);
        }
    }

    /// <summary>
    /// Context for ApplicationRule.
    /// </summary>
    public class ApplicationRuleContext
    {
        private GateUser m_gUser = null;
        private Application m_app = null;
        private Locale m_locale = null;
        /// <summary>
        /// By default a context is live and not historical; the shorter constructors pass these
        /// same defaults.
        /// </summary>
        private bool m_bIsLiveMessage = true;
        private bool m_bIsHistory = false;
        private GateUser m_gUserChild = null;
        private Device m_device = null;
        private bool m_bReloadState = false;

        /// <summary>
        /// Cosntructs a new ApplicationRuleContext with the specified application and gate user.
        /// </summary>
        /// <param name="app">The application for which the current rule handles.</param>
        /// <param name="gUser">The gate user for which the current rule handles.</param>
        public ApplicationRuleContext(Application app, GateUser gUser) : this(app, gUser, null, true, false, null)
        {
        }

        /// <param name="app">The application for which the current rule handles.</param>
        /// <param name="gUser">The gate user for which the current rule handles.</param>
        /// <param name="locale">The locale used for localizing presented data.</param>
        /// <param name="bLiveMessage">Indicates if current message is a live one (current time) or historical.</param>
        public ApplicationRuleContext(Application app, GateUser gUser, Locale locale, bool bLiveMessage)
            : this(app, gUser, locale, bLiveMessage, false, null)
        {
        }

        /// <param name="app">The application for which the current rule handles.</param>
        /// <param name="gUser">The gate user for which the current rule handles.</param>
        /// <param name="locale">The locale used for localizing presented data.</param>
        /// <param name="bLiveMessage">Indicates if current message is a live one (current time) or historical.</param>
        /// <param name="bIsHistory">Indicates if the change was triggered by a historical change.</param>
        public ApplicationRuleContext(Application app, GateUser gUser, Locale locale, bool bLiveMessage, bool bIsHistory)
            : this(app, gUser, locale, bLiveMessage, bIsHistory, null)
        {
        }

        /// <param name="app">The application for which the current rule handles.</param>
        /// <param name="gUser">The gate user for which the current rule handles.</param>
        /// <param name="locale">The locale used for localizing presented data.</param>
        /// <param name="bLiveMessage">Indicates if current message is a live one (current time) or historical.</param>
        /// <param name="bIsHistory">Indicates if the change was triggered by a historical change.</param>
        /// <param name="gUserChild">The child gate user.</param>
        public ApplicationRuleContext(Application app, GateUser gUser, Locale locale, bool bLiveMessage, bool bIsHistory, GateUser gUserChild)
            : this(app, gUser, locale, bLiveMessage, bIsHistory, gUserChild, null)
        {
        }

        /// <param name="app">The application for which the current rule handles.</param>
        /// <param name="gUser">The gate user for which the current rule handles.</param>
        /// <param name="locale">The locale used for localizing presented data.</param>
        /// <param name="bLiveMessage">Indicates if current message is a live one (current time) or historical.</param>
        /// <param name="bIsHistory">Indicates if the change was triggered by a historical change.</param>
        /// <param name="gUserChild">The child gate user.</param>
        /// <param name="device">The device for which the current rule handles.</param>
        public ApplicationRuleContext(Application app, GateUser gUser, Locale locale, bool bLiveMessage, bool bIsHistory, GateUser gUserChild, Device device)
        {
            m_app = app;
            m_gUser = gUser;
            m_locale = locale;
            m_bIsLiveMessage = bLiveMessage;
            m_bIsHistory = bIsHistory;
            m_gUserChild = gUserChild;
            m_device = device;
        }

        /// <summary>
        /// The gate user for whom the change has occured.
        /// </summary>
        public GateUser GateUser
        {
            get { return m_gUser; }
        }

        /// <summary>
        /// The current application for which the change has occured.
        /// </summary>
        public Application Application
        {
            get { return m_app; }
        }

        /// <summary>
        /// The device for whom the change has occured.
        /// </summary>
        public Device Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// The locale used to localize targeted messages.
        /// </summary>
        public Locale Locale
        {
            get
            {
                // When no locale was given, it is built from the application and the server
                // language path on first use and then cached.
                if (m_locale == null)
                {
                    m_locale = LocaleFactory.CreateLocale(m_app, Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
                }
                return m_locale;
            }
        }

        /// <summary>
        /// Weather or not the change is live (as opposed to historical).
        /// </summary>
        public bool LiveMessage
        {
            get { return m_bIsLiveMessage; }
        }

        /// <summary>
        /// Weather or not the change was triggered by a historical change.
        /// </summary>
        public bool IsHistory
        {
            get { return m_bIsHistory; }
        }

        public GateUser ChildGateUser
        {
            get { return m_gUserChild; }
        }

        /// <summary>
        /// Sets a one-shot flag, which CheckReloadStateAndReset reads and clears.
        /// </summary>
        public void ReloadStateNextGateMessage()
        {
            m_bReloadState = true;
        }

        /// <summary>
        /// Returns the flag and clears it, so it reports true at most once for each request.
        /// </summary>
        internal bool CheckReloadStateAndReset()
        {
            bool retVal = m_bReloadState;
            m_bReloadState = false;
            return retVal;
        }

        public void SetChildGateUser(GateUser user)
        {
            m_gUserChild = user;
        }

        public override string ToString()
        {
            // Uses the current culture, and the ToString of the user and the application; either
            // may be null.
            return string.Format("User: {0}, App: {1}", m_gUser, m_app);
        }

        /// <summary>
        /// Gets or sets FirstInDay.
        /// </summary>
        public bool FirstInDay { get; set; }

        /// <summary>
        /// Gets or sets LastInDay.
        /// </summary>
        public bool LastInDay { get; set; }

        /// <summary>
        /// Gets or sets FirstValidInDay.
        /// </summary>
        public bool FirstValidInDay { get; set; }

        /// <summary>
        /// Gets or sets NextMessage.
        /// </summary>
        public GateMessage NextMessage { get; set; }

        /// <summary>
        /// Gets or sets PreviousMessage.
        /// </summary>
        public GateMessage PreviousMessage { get; set; }

        /// <summary>
        /// Gets or sets LastValidInDay.
        /// </summary>
        public bool LastValidInDay { get; set; }

        /// <summary>
        /// Gets or sets Distance calculator.
        /// </summary>
        public IExposedDistance Distance { get; set; }
    }

    /// <summary>
    /// Reader for Application Rules
    /// </summary>
    public class ApplicationRuleReader : RuleReader
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="recRuleChain">The chain to reader rules for.</param>
        public ApplicationRuleReader(ApplicationRuleChain recRuleChain)
        {
            // Rules are read only for the chain ID that is given when the reader is constructed.
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetApplicationRuleReaderDAO(recRuleChain.ID);
        }
    }
}
