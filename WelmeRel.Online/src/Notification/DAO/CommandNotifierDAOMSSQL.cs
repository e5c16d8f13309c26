/*
 * Concrete SQL Server variant; all behaviour comes from CommandNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.DAO
{
    public class CommandNotifierDAOMSSQL : CommandNotifierDAOSQL
    {
    }
}
