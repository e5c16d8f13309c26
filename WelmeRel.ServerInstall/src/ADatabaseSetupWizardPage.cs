namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// A database setup page (MySQL, MS SQL): the connection the installer tests and creates the database
    /// with. Authentication is 1 for integrated (Windows) security, 2 for user name and password, 0 for an
    /// ODBC DSN.
    /// </summary>
    public abstract class ADatabaseSetupWizardPage : InnerWizardPage
    {
        private bool m_bUseWow64 = false;

        public abstract string Username { get; }
        public abstract string Password { get; }
        public abstract string Hostname { get; }
        public abstract int Port { get; }
        public abstract string OdbcDriver { get; }
        public abstract string Database { get; set; }
        public abstract string DSNName { get; set; }
        public abstract int Authentication { get; set; }

        /// <summary>
        /// Whether the 32-bit (WOW64) ODBC driver is used as well.
        /// </summary>
        public virtual bool UseWow64
        {
            get { return m_bUseWow64; }
            set { m_bUseWow64 = value; }
        }

        /// <summary>
        /// True when the name is a valid database name for this server.
        /// </summary>
        public abstract bool ValidateDatabaseName(string strDbName);
    }
}
