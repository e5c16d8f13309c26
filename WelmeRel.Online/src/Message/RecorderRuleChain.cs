using Privitix.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Class holding references to recorder rules.
    /// The order the rules are in, is determined by the ExecutionOrder attribute of each rule.
    /// The lower the order, the earlier it is executed.
    /// </summary>
    public class RecorderRuleChain : RuleChain
    {
        #region attributes
        /// <summary>
        /// The name of the default recorder rule chain
        /// </summary>
        public static readonly string DEFAULT_REC_CHAIN_NAME = "_DEFAUL_RECORDER_CHAIN";
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RecorderRuleChain()
            : this(DEFAULT_REC_CHAIN_NAME)
        {
        }

        /// <summary>
        /// Constructor with name.
        /// </summary>
        public RecorderRuleChain(string strName)
            : base(strName)
        {
        }
        #endregion

        /// <summary>
        /// Each call makes a new reader, filtered by this chain's id.
        /// </summary>
        protected override RuleReader GetReader()
        {
            // The base constructor calls this, so the chain id must already be loaded or created
            // before it runs.
            return new RecorderRuleReader(this);
        }
    }
}
