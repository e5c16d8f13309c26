/*
 * Lets a UDP connection be matched, case-insensitively, against a device IMEI given as a string,
 * falling back to default equality otherwise. The hash code follows the IMEI when one is known.
 */
using WelmeRel.Online.Net.Udp;
using System;
using NLog;

using System.Net.Sockets;


namespace WelmeRel.CalAmp.Base
{
    public abstract class CalAmpUdpConnectionBase : UdpConnection
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public CalAmpUdpConnectionBase(UdpClientWrapper wrapper)
            : base(wrapper)
        {
        }

        #region - Wrapper Overrides -
        public override bool Equals(object obj)
        {
            bool ret = false;

            // Only an argument whose exact type is string takes the IMEI path; with no device or
            // no IMEI, the base comparison is used.
            if ((obj != null) && (obj.GetType() == typeof(string)) && (Device != null) && (Device.IMEI != null))
            {
                ret = (String.Compare(obj.ToString(), Device.IMEI.ToString(), true, System.Globalization.CultureInfo.InvariantCulture) == 0);
            }
            else
            {
                ret = base.Equals(obj);
            }

            return ret;
        }

        public override int GetHashCode()
        {
            return ((Device == null) || (Device.IMEI == null)) ? base.GetHashCode() : Device.IMEI.GetHashCode();
        }
        #endregion
    }
}
