namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Summary description for GatePostProcessorDAOMSSQL.
    /// </summary>
    public class GatePostProcessorDAOMSSQL : GatePostProcessorDAOSQL
    {
        /// <summary>
        /// DAO for GatePostProcessor on MSSQL.
        /// </summary>
        public GatePostProcessorDAOMSSQL()
        {
        }
    }
}
