using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Net;
using NLog;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Enables users of the SDK to determines (in pluggable rule classes which inherits this interface) 
    /// if an incoming message should be
    /// recorded or not.
    /// NOTE: For this class to really be pluggable; the user must create an mapping within 
    /// DataAccess.MsgInfo that maps between the file holding the implementation of 
    /// the rule and the internal implementation used by the GateServer. This mapping must then be
    /// associated with a device.
    /// </summary>
    [BaseType(Description = "Recorder Rule")]
    public abstract class RecorderRule : Rule
    {
        /// <summary>
        /// Constructor taking enable status and execution order
        /// </summary>
        /// <param name="bEnable">Specifies if rule is enabled or not</param>
        /// <param name="iExecOrder">Rule execution order</param>
        public RecorderRule(bool bEnable, int iExecOrder)
            : base(bEnable, iExecOrder)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public RecorderRule()
        {
        } 

        /// <summary>
        /// Called by the GateServer to decide what to do with the single NMEA message.
        /// </summary>
        /// <param name="gateMessage">Gate message to process</param>
        /// <param name="device">Clients's device</param>        
        public abstract void ProcessMessage(GateMessageWriter gateMessage, Device device);

        /// <summary>
        /// Sets the nmea connection used by this rule.
        /// </summary>
        /// <param name="conn">a NmeaConnection instance</param>
        internal void SetNmeaConnection(NmeaConnection conn)
        {
            // No null check; the rule keeps whatever connection it is given, and NmeaConnection
            // returns null until this is called.
            m_conn = conn;
        }

        /// <summary>
        /// Nmea Connection
        /// </summary>
        protected NmeaConnection NmeaConnection
        {
            get { return m_conn; }
        }

        /// <summary>
        /// Gets and sets the rule chain this rule belongs to.
        /// </summary>
        public override RuleChain Chain
        {
            get
            {
                // The chain is loaded lazily on first access from the stored chain id and then
                // cached.
                if (m_ruleChain == null)
                {
                    m_ruleChain = new RecorderRuleChain();
                    // This goes through the name constructor first, which loads or creates the
                    // default chain, and then reloads by ID.
                    m_ruleChain.LoadByID(ObjDAO.ChainId);
                }
                return m_ruleChain;
            }
            set
            {
                // The setter stores the chain id and drops the cached m_ruleChain, so the next
                // getter call loads the chain for the new id.
                ObjDAO.ChainId = value.ID;
                m_ruleChain = null;
            }
        }

        protected override RuleChain CreateDefaultChain()
        {
            // Used by Rule.Update when the rule has no chain yet.
            return new RecorderRuleChain();
        }

        /// <summary>
        /// Gets the DAO object as a RecorderRuleDAOSQL object.
        /// </summary>
        protected override RuleDAOSQL ObjDAO
        {
            get
            {
                // The DAO is created on first use, so every Rule property reaches the database
                // object through this getter.
                if (DaoBaseObject == null) SetDaoObject(GateDAOFactory.GetDAOFactory().GetRecorderRuleDAO());
                return (RecorderRuleDAOSQL)DaoBaseObject;
            }
        }

        #region Private Attributes
        /// <summary>
        /// Holds the nmea connection.
        /// </summary>
        private NmeaConnection m_conn = null;
        /// <summary>
        /// Holds a reference to the recorder rule chain.
        /// </summary>
        private RecorderRuleChain m_ruleChain = null;
        #endregion
    }
}
