namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Placeholder in the page list for the database setup page until the database is chosen (the
    /// wizard then puts the MySQL or MS SQL page in its place). It holds no connection.
    /// </summary>
    public class DummyDatabaseSetupPage : ADatabaseSetupWizardPage
    {
        public static readonly DummyDatabaseSetupPage ms_DummyDatabasePage = new DummyDatabaseSetupPage();

        public DummyDatabaseSetupPage()
        {
            this.StepName = "Database setup";
        }

        public override string Username { get { return null; } }
        public override string Password { get { return null; } }
        public override string Hostname { get { return null; } }
        public override int Port { get { return -1; } }
        public override string OdbcDriver { get { return null; } }
        public override string Database { get { return null; } set { } }
        public override string DSNName { get { return null; } set { } }
        public override int Authentication { get { return 0; } set { } }

        public override bool ValidateDatabaseName(string strDbName)
        {
            return false;
        }
    }
}
