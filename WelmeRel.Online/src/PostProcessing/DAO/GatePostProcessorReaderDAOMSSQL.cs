namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Summary description for GatePostProcessorReaderDAOMSSQL.
    /// </summary>
    public class GatePostProcessorReaderDAOMSSQL : GatePostProcessorReaderDAOSQL
    {
        /// <summary>
        /// DAO for GatePostProcessorReader on MSSQL.
        /// </summary>
        public GatePostProcessorReaderDAOMSSQL()
        {
        }
    }
}
