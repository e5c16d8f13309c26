namespace Privitix.Diagnostics
{
    /// <summary>
    /// SQL Server log-in kinds, as the installer's authentication value (an int shared with
    /// eMySQLAuth, so the values differ).
    /// </summary>
    public enum eMSSQLServerAuth
    {
        eWindowsAuth = 1,
        eSQLServerAuth = 2
    }

    /// <summary>
    /// MySQL log-in kinds: only ODBC, which the installer's MySQL page reports as 0.
    /// </summary>
    public enum eMySQLAuth
    {
        eODBC = 0
    }
}
