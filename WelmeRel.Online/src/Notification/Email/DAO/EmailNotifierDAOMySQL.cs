/*
 * Concrete MySQL variant; all behaviour comes from EmailNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.Email.DAO
{
    public class EmailNotifierDAOMySQL: EmailNotifierDAOSQL
    {
    }
}
