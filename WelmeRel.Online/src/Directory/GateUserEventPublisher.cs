namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Used to allow gate user to publish events
    /// </summary>
    public class GateUserEventPublisher : Privitix.ObjectEvent.IPublisher
    {
        private int m_UserID;

        public GateUserEventPublisher(int iUserID)
        {
            m_UserID = iUserID;
        }

        /// <summary>
        /// Event name for a deleted user.
        /// </summary>
        public static readonly string DELETED = "Deleted";

        public int ID { get { return m_UserID; } }

        public override string ToString()
        {
            // Gives the type name then the id, for example
            // "WelmeRel.Online.Directory.GateUserEventPublisher UserID: 42".
            return string.Format("{0} UserID: {1}", GetType(), m_UserID);
        }
    }
}
