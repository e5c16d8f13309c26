namespace WelmeRel.Online.Notification.Flag.DAO
{
    /// <summary>
    /// DAO for reading all the flag_notifier and flag_notifier_operation tables
    /// </summary>
    public class FlagNotifierDAOMySQL : FlagNotifierDAOSQL
    {
        /// <summary>
        /// Adds nothing to the base; the factory can pick it by database type.
        /// </summary>
        public FlagNotifierDAOMySQL()
			: base()
        {
        }
    }
}
