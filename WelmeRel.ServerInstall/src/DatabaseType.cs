/*
 * Lists the database choices; MSSQL is zero, so it is the default value.
 */
namespace WelmeRel.ServerInstall
{
	public enum DatabaseType
	{
		MSSQL = 0,
		MySQL,
		Manual
	}

}
