using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Provides low-level database operations for GatePostProcessor
    /// </summary>
    public abstract class GatePostProcessorDAOSQL : TypeInstanceDAOSQL
    {
        private const string m_strTableName = "post_processor";

        /// <summary>
        /// Constructor for GatePostProcessorDAOSQL
        /// </summary>
        public GatePostProcessorDAOSQL()
        {
            // Every column accessor below reads from and writes to this table.
            AddTable(m_strTableName);
        }

        /// <summary>
        /// Name of Post Processor
        /// </summary>
        public virtual string Name
        {
            get
            {
                return GetString(m_strTableName, "name");
            }
            set
            {
                SetString(m_strTableName, "name", value);
            }
        }

        /// <summary>
        /// Description of Post Processor
        /// </summary>
        public virtual string Description
        {
            get
            {
                return GetString(m_strTableName, "description");
            }
            set
            {
                SetString(m_strTableName, "description", value);
            }
        }

        /// <summary>
        /// Load by post processor id
        /// </summary>
        /// <param name="iID"></param>
        public override void LoadByID(int iID)
        {
            // iID is an int, so formatting it into the SQL cannot change the query's structure.
            Fill(string.Format("SELECT * FROM {0} WHERE post_processor_id = {1}", m_strTableName, iID), m_strTableName);
        }
    }
}
