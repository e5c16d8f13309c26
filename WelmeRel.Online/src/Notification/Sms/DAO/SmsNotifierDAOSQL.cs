/*
 * Shared SQL base for the SMS notifier DAOs; it only passes true to the CommandNotifierDAOSQL
 * constructor.
 */
using WelmeRel.Online.Notification.DAO;
using Privitix.Directory;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Notification.Sms.DAO
{
    public abstract class SmsNotifierDAOSQL : CommandNotifierDAOSQL
    {

        public SmsNotifierDAOSQL()
            : base(true)
        {
        }
    }
}
