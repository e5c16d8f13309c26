/*
 * MSSQL variant of the SMS self notifier DAO; it adds nothing to its SQL base.
 */
namespace WelmeRel.Online.Notification.Sms.DAO
{
    public class SmsSelfNotifierDAOMSSQL : SmsSelfNotifierDAOSQL
    {
        public SmsSelfNotifierDAOMSSQL()
            : base()
        {
        }
    }
}
