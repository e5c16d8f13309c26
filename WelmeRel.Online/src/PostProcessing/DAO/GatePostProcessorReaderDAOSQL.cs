using Privitix.Reflection.DAO;

namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Provides low-level database operations for GatePostProcessorReader
    /// </summary>
    public abstract class GatePostProcessorReaderDAOSQL : TypeInstanceReaderDAOSQL
    {
        /// <summary>
        /// Constructor for GatePostProcessorReaderDAOSQL
        /// </summary>
        public GatePostProcessorReaderDAOSQL()
        {
        }

        /// <summary>
        /// Gets a select command used to read GatePostProcessors that combines loadable_type and post_processor.
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlCommand()
        {
            // The trailing space lets a derived reader add clauses such as WHERE after this text.
            return @"SELECT * FROM loadable_type lt JOIN post_processor pp ON pp.type_id = lt.type_id ";
        }
    }
}
