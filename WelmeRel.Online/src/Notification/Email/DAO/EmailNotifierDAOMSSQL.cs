/*
 * Concrete SQL Server variant; all behaviour comes from EmailNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.Email.DAO
{
    public class EmailNotifierDAOMSSQL : EmailNotifierDAOSQL
    {
    }
}
