namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Summary description for GatePostProcessorDAOMySQL.
    /// </summary>
    public class GatePostProcessorDAOMySQL : GatePostProcessorDAOSQL
    {
        /// <summary>
        /// DAO for GatePostProcessor on MySQL.
        /// </summary>
        public GatePostProcessorDAOMySQL()
        {
        }
    }
}
