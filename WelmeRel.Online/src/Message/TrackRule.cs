using WelmeRel.Online.Message;
using Privitix.Reflection;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using NLog;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Recorder rule that handles OdometerAcc.
    /// </summary>
    [Loadable(Installable = true, Description = "Handles OdometerAcc")]
    public class TrackRule : RecorderRule
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public TrackRule()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called by the GateServer to decide what to do with the single NMEA message.
        /// </summary>
        /// <param name="gateMessage">Gate message to process</param>
        /// <param name="device">Clients's device</param>
        public override void ProcessMessage(GateMessageWriter gateMessage, Device device)
        {
        }
        /// <summary>
        /// Installed enabled at order 100000, after SaveAllRule at 90000 in the default chain.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            Enabled = true;
            // Orders must be unique within a chain, because the reader keys rules by exe_order.
            ExecutionOrder = 100000;
            Name = "Track recorder rule";
            Description = "Handles OdometerAcc";
            Chain = new RecorderRuleChain();
            this.Update();
            
            base.Install(typeInfo);
        }
        #endregion

        #region Private Attributes
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
