using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Threading;
using NLog;
using System.Collections.Generic;
using System.Threading;
using Privitix.Directory;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Base class responsable for creation of rule instances.
    /// </summary>
    public abstract class RuleReader: TypeInstanceReader
    {
        #region Properties
        /// <summary>
        /// Returns the daoBaseObject as a RuleReaderDAOSQL object.
        /// </summary>
        private RuleReaderDAOSQL m_DAO
        {
            get { return (RuleReaderDAOSQL)base.DaoBaseObject; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the instance ID.
        /// </summary>
        /// <param name="dicArguments"></param>
        /// <returns></returns>
        protected override int GetInstanceID(Dictionary<string, object> dicArguments)
        {
            // The argument must be present and boxed as int, otherwise this throws.
            return (int)dicArguments["rule_id"];
        }

        /// <summary>
        /// Gets a list of rules for this device that also are enabled.
        /// </summary>
        /// <returns>A list of rules for the specified device.</returns>
        public List<Rule> GetRules()
        {
            return GetRules(true);
        }

        /// <summary>
        /// Gets a list of rules for this device.
        /// </summary>
        /// <param name="bEnabled">If true gets only enabled rules, otherwise all.</param>
        /// <returns></returns>
        public List<Rule> GetRules(bool bEnabled)
        {
            List<Rule> listRules;
            // The sorted list is fetched once per reader instance and reused on later calls.
            if (m_listRuleTypes == null)
            {
                // The cache is shared by all readers and keyed by chain id.
                using (TimedReaderWriterLock.ReaderLock(m_rwLockCache, "RuleReader.GetRules")) {
                    if (m_listRuleTypesCache.ContainsKey(m_DAO.ChainID))
                        m_listRuleTypes = m_listRuleTypesCache[m_DAO.ChainID];
                    else
                    {
                        // Freshly loaded types are keyed by exe_order, so two rules in one chain
                        // with the same order throw ArgumentException on Add.
                        m_listRuleTypes = new SortedList<int, LoadableType>();
                        // The lock is raised to writer while loading from the database.
                        using (TimedReaderWriterLock.UpgradeToWriterLock(m_rwLockCache, "RuleReader.GetRules")) {
                            foreach (LoadableType objType in LoadLoadableTypes)
                            {
                                m_listRuleTypes.Add(objType.GetInteger("exe_order"), objType);
                            }
                        }
                    }
                }
            }

            // New rule instances are built on each call from the cached types; only the type data
            // is shared.
            listRules = new List<Rule>();
            foreach (LoadableType objType in m_listRuleTypes.Values)
            {
                // When bEnabled is true, disabled rules are skipped.
                if (bEnabled && !objType.GetBool("enabled"))
                {
                    continue;
                }

                Rule objRule = (Rule)TypeManager.Load(objType);
                listRules.Add(objRule);
            }
            return listRules;
        }
        #endregion

        #region Protected Constructors
        /// <summary>
        /// Protected constructor, only inheriting classes should call this contructor. 
        /// </summary>
        protected RuleReader()
        {
        } 
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Empties the cache for all chains, so later reader instances load from the database
        /// again. Readers that already hold a list keep it.
        /// </summary>
        public static void ClearCache()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLockCache, "RuleReader.ClearCache")) {
                m_listRuleTypesCache.Clear();
            }
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// Holds a list of all rule types. We do not need a LoadableTypeReader since we
        /// only load a few rule types for each message, and we do it constantly, so just one
        /// DB query is enough.
        /// </summary>
        private SortedList<int, LoadableType> m_listRuleTypes = null;
        /// <summary>
        /// Logger.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds a cache of all rule types using the rule chain ids as keys.
        /// </summary>
        private static Dictionary<int, SortedList<int, LoadableType>> m_listRuleTypesCache = new Dictionary<int,SortedList<int,LoadableType>>();
        /// <summary>
        /// Holds the cache lock.
        /// </summary>
        private static ReaderWriterLock m_rwLockCache = new ReaderWriterLock();
        #endregion
    }
}
