/*
 * Concrete MySQL variant; all behaviour comes from EmailSelfNotifierDAOSQL.
 */
namespace WelmeRel.Online.Notification.Email.DAO
{
    public class EmailSelfNotifierDAOMySQL : EmailSelfNotifierDAOSQL
    {
    }
}
