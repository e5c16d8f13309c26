namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Summary description for GatePostProcessorReaderDAOMySQL.
    /// </summary>
    public class GatePostProcessorReaderDAOMySQL : GatePostProcessorReaderDAOSQL
    {
        /// <summary>
        /// DAO for GatePostProcessorReader on MySQL.
        /// </summary>
        public GatePostProcessorReaderDAOMySQL()
        {
        }
    }
}
