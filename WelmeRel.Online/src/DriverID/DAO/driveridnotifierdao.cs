/*
 * Driver ID notifier DAO that inherits all behaviour from VirtualTrackNotifierDAO unchanged.
 */
using System.Data.Common;
using Privitix.DAO;
using WelmeRel.Online.VirtualTrack.DAO;

namespace WelmeRel.Online.DriverID.DAO
{
    public class DriverIDNotifierDAO : VirtualTrackNotifierDAO
    {
        public DriverIDNotifierDAO()
        {
        }
    }
}
