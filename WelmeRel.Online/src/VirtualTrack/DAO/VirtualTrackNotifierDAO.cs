/*
 * Notifier data access for virtual tracks, built with true passed to the NotifierDAOSQL
 * constructor.
 */
using WelmeRel.Online.Notification.DAO;

namespace WelmeRel.Online.VirtualTrack.DAO
{
    public class VirtualTrackNotifierDAO : NotifierDAOSQL
    {
        public VirtualTrackNotifierDAO(): base(true)
        {
        }
    }
}
