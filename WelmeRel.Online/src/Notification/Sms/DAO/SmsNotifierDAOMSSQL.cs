/*
 * MSSQL variant of the SMS notifier DAO; it adds nothing to its SQL base.
 */
namespace WelmeRel.Online.Notification.Sms.DAO
{
    public class SmsNotifierDAOMSSQL : SmsNotifierDAOSQL
    {
        public SmsNotifierDAOMSSQL()
            : base()
        {
        }
    }
}
