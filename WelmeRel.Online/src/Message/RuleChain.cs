using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// A rule chain, holding references to a list of rules.
    /// The order the rules is in within the list, is determined by the ExecutionOrder attribute of each rule
    /// The lower the order, the earliar it is executed.
    /// </summary>
    public abstract class RuleChain : BOItem
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        protected RuleChain(string strName)
        {
            try
            {
                // The chain is looked up by name; if no row exists it is created and saved at
                // once.
                LoadByName(strName);
            }
            catch (NotFoundException)
            {
                // Update runs only after the name is set, so the new row is saved with that name.
                DAO.Name = strName;
                Update();
                m_nlog.Info("Adding New RuleChain to db = {0}", this);
            }
            // Only enabled rules are loaded, in ascending execution order, once at construction;
            // rules added later are not in this list.
            m_rules = new List<Rule>();
            foreach (Rule objRule in GetReader().GetRules())
                m_rules.Add(objRule);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the name of the chain.
        /// </summary>
        public string Name
        {
            get
            {
                return this.DAO.Name;
            }
        }

        /// <summary>
        /// Returns the description of the chain
        /// </summary>
        public virtual string Description
        {
            get
            {
                return this.DAO.Description;
            }
        }

        /// <summary>
        /// Gets a DAO object
        /// </summary>
        protected RuleChainDAOSQL DAO
        {
            get
            {
                if (DaoBaseObject == null) SetDaoObject(GateDAOFactory.GetDAOFactory().GetRuleChainDAO());
                return (RuleChainDAOSQL)DaoBaseObject;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the rule at the specified index. The index is the order has been set by
        /// each rule in the database.
        /// </summary>
        /// <param name="iIndex">Index of the rule</param>
        /// <returns>A rule specified by the index.</returns>
        public Rule GetRule(int iIndex)
        {
            Rule recRule = null;
            // An index out of range returns null instead of throwing.
            if (iIndex >= 0 && iIndex < m_rules.Count)
            {
                recRule = m_rules[iIndex];
            }
            return recRule;
        }

        /// <summary>
        /// Returns the number of rules in this chain.
        /// </summary>
        public int RuleCount
        {
            get
            {
                return m_rules.Count;
            }
        }

        public void AddRule(Rule rule, int iExecutionOrder)
        {
            // The rule is saved to the database but not added to m_rules, so RuleCount and GetRule
            // do not change until the chain is loaded again.
            rule.ExecutionOrder = iExecutionOrder;
            rule.Chain = this;            
            rule.Update();
        }

        /// <summary>
        /// Load a rule chain by its name.
        /// </summary>
        public virtual void LoadByName(string strName)
        {
            this.DAO.LoadByName(strName);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Returns the reader used to load the rules of this chain.
        /// </summary>
        protected abstract RuleReader GetReader();
        #endregion

        #region Public Methods
        /// <summary>
        /// To string.
        /// </summary>
        /// <returns>Chain Name</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Disposes the class.
        /// </summary>
        public override void Dispose()
        {
            if (m_rules != null)
            {
                foreach (Rule rec in m_rules) rec.Dispose();
            }
            base.Dispose();
        }
        #endregion

        #region Private Attributes#
        /// <summary>
        /// Holds a list of active rules.
        /// </summary>
        private List<Rule> m_rules = null;
        /// <summary>
        /// Holds a rw lock to protect the list.
        /// </summary>
        private ReaderWriterLock m_rwLockList = new ReaderWriterLock();
        /// <summary>
        /// Logger.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
