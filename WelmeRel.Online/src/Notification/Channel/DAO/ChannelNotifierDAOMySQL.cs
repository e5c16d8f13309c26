/*
 * Concrete ChannelNotifierDAOSQL subclass; all table setup and behavior come from the base class.
 */
using WelmeRel.Online.Notification.DAO;

namespace WelmeRel.Online.Notification.Channel.DAO
{
	public class ChannelNotifierDAOMySQL : ChannelNotifierDAOSQL
	{
        public ChannelNotifierDAOMySQL()
        {
            
        }
    }
}
