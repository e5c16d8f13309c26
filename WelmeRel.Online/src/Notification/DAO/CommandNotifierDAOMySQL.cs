/*
 * Concrete MySQL variant; all behaviour comes from CommandNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.DAO
{
    public class CommandNotifierDAOMySQL : CommandNotifierDAOSQL
    {
    }
}
