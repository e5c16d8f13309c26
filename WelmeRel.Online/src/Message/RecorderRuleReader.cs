using Privitix.Reflection;
using Privitix.DAO;
using NLog;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Class responsable for creation of recorder rule instances.
    /// </summary>
    public class RecorderRuleReader: RuleReader
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>
        /// The ID of the given rule chain is used as a filter.
        /// </remarks>
        /// <param name="recRuleChain">Limits all functions using the DAO objects to only use
        /// SQL queries that affect records with the id of this chain.</param>
        public RecorderRuleReader(RecorderRuleChain recRuleChain)
        {
            // The chain id is fixed here; the reader only sees rules of this chain.
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetRecorderRuleReaderDAO(recRuleChain.ID);
        }

        #endregion

        #region Private Attributes
        /// <summary>
        /// Logger.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
